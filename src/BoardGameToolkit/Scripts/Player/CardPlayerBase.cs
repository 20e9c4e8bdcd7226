/*
 * A serializable player with a name, a colour of any type and a hand dealt from an IDeck.
 * RemoveCardFromHand pops the card added last, or gives null when the hand is empty.
 */
using System;
using System.Collections.Generic;
using BoardgameToolkit.Cards;
using BoardgameToolkit.Helpers.Extensions;
using UnityEngine;

namespace BoardgameToolkit.Player
{
    public enum PlayerColors { RED, BLUE, GREEN, YELLOW }

    [Serializable]
    public abstract class CardPlayerBase<TColor>
    {
        public string Name;
        public TColor Color;
        [SerializeField] List<Card> hand = new();

        public int HandSize => hand.Count;

        protected CardPlayerBase() { }

        protected CardPlayerBase(ref IDeck deck, int startingHandSize)
        {
            // Dealing stops when the deck runs out, so asking for 7 cards from a 5-card deck
            // leaves a hand of 5.
            for (int i = 0; i < startingHandSize && deck.DeckSize > 0; i++)
                hand.Add(new Card(deck.Draw()));
        }

        public ICard RemoveCardFromHand() => hand.TakeLast();
    }
}
