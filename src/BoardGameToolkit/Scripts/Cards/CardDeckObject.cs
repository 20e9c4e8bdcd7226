/*
 * An asset that holds a CardDeck_JSON and forwards deck calls to it, raising OnDrawCard after each
 * draw that yields a card and OnShuffledCards after every shuffle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BoardgameToolkit.Cards
{
    public class CardDeckObject : ScriptableObject, IDeck, IEnumerable<ICard>
    {
        [SerializeField] CardDeck_JSON deck = new();

        public event Action<ICard> OnDrawCard;
        public event Action<IEnumerable<ICard>> OnShuffledCards;

        public int DeckSize => deck.DeckSize;

        public void Init(IEnumerable<ICard> cards) => deck.Init(cards);
        public void BuildStandardDeck() => deck.BuildStandardDeck();
        public void ClearDeck() => deck.ClearDeck();

        public ICard Draw()
        {
            ICard card = deck.Draw();
            // An empty deck returns null and raises no event.
            if (card != null)
                OnDrawCard?.Invoke(card);
            return card;
        }

        public void ShuffleDeck()
        {
            deck.ShuffleDeck();
            // Handlers get the live deck, not a snapshot, so enumerating it later also sees later
            // draws.
            OnShuffledCards?.Invoke(deck);
        }

        public IEnumerator<ICard> GetEnumerator() => deck.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
