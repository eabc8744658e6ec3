/*
 * A playing card: rank, suit and the id of its copy in a deck. Ranks carry their pip values, so
 * (int)rank prints a numbered card; Ace is 1, and each game ranks it on its own.
 */
using System;

namespace Platform.Cards
{
    public enum Rank : byte
    {
        Ace = 1,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King,
    }

    public enum Suit : byte
    {
        Clubs,
        Diamonds,
        Hearts,
        Spades,
    }

    /// <summary>Номер экземпляра карты в колоде или шузе.</summary>
    public readonly struct CardId : IEquatable<CardId>
    {
        public CardId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(CardId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is CardId other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => Value.ToString();

        public static bool operator ==(CardId left, CardId right) => left.Equals(right);
        public static bool operator !=(CardId left, CardId right) => !left.Equals(right);
    }

    /// <summary>
    /// Карта: ранг, масть и номер экземпляра. Две карты равны, только если совпадают все три.
    /// </summary>
    public readonly struct Card : IEquatable<Card>
    {
        public Card(Rank rank, Suit suit, CardId id)
        {
            Rank = rank;
            Suit = suit;
            Id = id;
        }

        public Rank Rank { get; }
        public Suit Suit { get; }
        public CardId Id { get; }

        public bool Equals(Card other) => Rank == other.Rank && Suit == other.Suit && Id == other.Id;
        public override bool Equals(object obj) => obj is Card other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Rank, Suit, Id.Value);
        public override string ToString() => CardText.Short(this);

        public static bool operator ==(Card left, Card right) => left.Equals(right);
        public static bool operator !=(Card left, Card right) => !left.Equals(right);
    }
}
