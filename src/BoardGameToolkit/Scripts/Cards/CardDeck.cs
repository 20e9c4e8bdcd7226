/*
 * Keeps a deck as a serialized list of Card copies whose end is the top. Draw removes from the end
 * and gives null on an empty deck, and ShuffleDeck reorders the list in place. BuildStandardDeck
 * replaces the contents with all 52 suit and face pairs and returns the same deck, so calls can be
 * chained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BoardgameToolkit.Helpers.Extensions;
using UnityEngine;

namespace BoardgameToolkit.Cards
{
    public interface IDeck
    {
        int DeckSize { get; }
        ICard Draw();
    }

    [Serializable]
    public abstract class CardDeck : IDeck, IEnumerable<ICard>
    {
        [SerializeField] List<Card> cards = new();

        public int DeckSize => cards.Count;

        /// <summary>
        /// Each source card is copied into a new Card, and the old list is replaced, not cleared; a
        /// null source or a null card throws.
        /// </summary>
        public void Init(IEnumerable<ICard> deck) => cards = deck.Select(card => new Card(card)).ToList();

        public CardDeck BuildStandardDeck()
        {
            // Suits are the outer loop and faces the inner one, so Clubs Ace through King come
            // first and a fresh deck draws the King of Spades first.
            Init(from Suit suit in Enum.GetValues(typeof(Suit))
                 from Face face in Enum.GetValues(typeof(Face))
                 select new Card(suit, face));
            return this;
        }

        public void ClearDeck() => cards.Clear();

        public ICard Draw() => cards.TakeLast();

        public void ShuffleDeck()
        {
            // Fisher–Yates: each position from the end swaps with a random index from 0 to itself
            // inclusive; with zero or one card the loop never runs.
            for (int i = cards.Count - 1; i > 0; i--)
            {
                int j = System.Random.Shared.Next(i + 1);
                (cards[i], cards[j]) = (cards[j], cards[i]);
            }
        }

        /// <summary>
        /// Enumerates from the bottom of the deck to the top, the reverse of draw order.
        /// </summary>
        public IEnumerator<ICard> GetEnumerator() => ((IEnumerable<ICard>)cards).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [Serializable]
    public class CardDeck_JSON : CardDeck
    {
        public CardDeck_JSON() { }
        public CardDeck_JSON(IEnumerable<ICard> cards) => Init(cards);
    }
}
