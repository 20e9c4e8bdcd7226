/*
 * Card values: one of four suits and a face from Ace (1) to King (13), compared by value across
 * any ICard. CardBase holds the two serialized fields, and Card adds a copy constructor from any
 * ICard.
 */
using System;
using UnityEngine;

namespace BoardgameToolkit.Cards
{
    public enum Suit { Clubs, Diamonds, Hearts, Spades }

    /// <summary>
    /// Ace starts at 1, so a face cast to int is its rank, with King as 13.
    /// </summary>
    public enum Face { Ace = 1, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King }

    public interface ICard
    {
        Suit GetSuit();
        Face GetFace();
    }

    [Serializable]
    public class CardBase : ICard
    {
        [SerializeField] Suit suit;
        [SerializeField] Face face;

        public CardBase(Suit suit, Face face)
        {
            this.suit = suit;
            this.face = face;
        }

        public Suit GetSuit() => suit;
        public Face GetFace() => face;

        /// <summary>
        /// Any ICard with the same suit and face is equal, so a Card and a CardBase that are both
        /// the Seven of Hearts compare equal. The hash uses the same two fields, so sets and
        /// dictionaries agree with Equals.
        /// </summary>
        public override bool Equals(object other) => other is ICard card && card.GetSuit() == suit && card.GetFace() == face;
        public override int GetHashCode() => HashCode.Combine(suit, face);
        public override string ToString() => $"{face} of {suit}";

        /// <summary>
        /// These go through the static object.Equals, which makes two nulls equal and null against
        /// a card unequal without calling the override.
        /// </summary>
        public static bool operator ==(CardBase a, CardBase b) => Equals(a, b);
        public static bool operator !=(CardBase a, CardBase b) => !Equals(a, b);
        public static bool operator ==(CardBase a, ICard b) => Equals(a, b);
        public static bool operator !=(CardBase a, ICard b) => !Equals(a, b);
        public static bool operator ==(ICard a, CardBase b) => Equals(a, b);
        public static bool operator !=(ICard a, CardBase b) => !Equals(a, b);
    }

    [Serializable]
    public class Card : CardBase
    {
        public Card(Suit suit, Face face) : base(suit, face) { }
        public Card(ICard card) : base(card.GetSuit(), card.GetFace()) { }
    }
}
