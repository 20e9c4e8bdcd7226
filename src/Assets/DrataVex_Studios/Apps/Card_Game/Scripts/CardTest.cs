/*
 * Builds a standard deck, deals a five-card hand from it to a player, and logs both as JSON along
 * with their sizes and a removed card.
 */
using BoardgameToolkit.Cards;
using BoardgameToolkit.Player;
using UnityEngine;

public class CardTest : Core.Behaviour
{
    public CardDeck deckk;
    IDeck deck;

    protected override void Awake()
    {
        base.Awake();
        deck = new CardDeck_JSON().BuildStandardDeck();
        Player player = new(ref deck, 5)
        {
            Color = PlayerColors.BLUE,
            Name = "Jordan"
        };
        Log(JsonUtility.ToJson(player));
        Log(JsonUtility.ToJson(deck));
        Log(player.HandSize);
        Log(deck.DeckSize);
        ICard removed = player.RemoveCardFromHand();
        Log(removed);
        // These lines run the same comparison under different compile-time types; operator == is
        // chosen by static type, so each may resolve to a different overload or to reference
        // equality.
        Log((CardBase)removed == (CardBase)new Card(removed));
        Log(removed == new Card(removed));
        Log(new Card(removed) == removed);
        Log(new Card(removed) == (Card)removed);
        Log(removed.Equals(new Card(removed)));
    }
}
