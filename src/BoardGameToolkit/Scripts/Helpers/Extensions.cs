/*
 * Card helpers: AsInt gives a suit's enum index (Clubs 0 to Spades 3), and TakeLast removes and
 * returns a list's last card, or null if the list is empty.
 */
using System.Collections.Generic;
using BoardgameToolkit.Cards;

namespace BoardgameToolkit.Helpers.Extensions
{
    public static class CardExtensions
    {
        public static int AsInt(this Suit suit) => (int)suit;

        public static Card TakeLast(this List<Card> cards)
        {
            if (cards.Count == 0)
                return null;
            Card card = cards[cards.Count - 1];
            cards.RemoveAt(cards.Count - 1);
            return card;
        }
    }
}
