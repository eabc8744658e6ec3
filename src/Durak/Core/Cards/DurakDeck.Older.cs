/*
 * Keeps a fixed card array ordered from top to bottom, plus a cursor of cards drawn so far. Draw
 * returns the card at the cursor and advances it, without removing anything from the array. One
 * constructor builds a shuffled standard deck from a size and a random source. The other takes an
 * explicit top-to-bottom order and rejects an empty list or repeated card ids.
 */
using Platform.Cards;
using Durak.Core.Rules;
using System;
using System.Collections.Generic;

namespace Durak.Core.Cards
{
    public sealed class DurakDeck
    {
        private static readonly Rank[] SmallDeckRanks =
        {
            Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine, Rank.Ten,
            Rank.Jack, Rank.Queen, Rank.King, Rank.Ace,
        };

        // Полная колода играет тузом старше короля: 2 3 4 … 10 В Д К Т.
        private static readonly Rank[] FullDeckRanks =
        {
            Rank.Deuce, Rank.Three, Rank.Four, Rank.Five, Rank.Six, Rank.Seven,
            Rank.Eight, Rank.Nine, Rank.Ten, Rank.Jack, Rank.Queen, Rank.King, Rank.Ace,
        };

        private static readonly Suit[] Suits =
        {
            Suit.Clubs, Suit.Diamonds, Suit.Hearts, Suit.Spades,
        };

        private readonly Card[] _cards;
        /// <summary>
        /// Counts cards taken by Draw. It is also the index of the next card to return.
        /// </summary>
        private int _drawnCount;

        public int TotalCount => _cards.Length;

        public int RemainingCount => _cards.Length - _drawnCount;

        // Самая глубокая карта колоды.
        public Card Bottom => _cards[_cards.Length - 1];

        public DurakDeck(DeckSize size, IRandomSource random)
        {
            if (random == null) throw new ArgumentNullException(nameof(random));
            _cards = BuildOrdered(size);
            Shuffle(random);
        }

        public DurakDeck(IReadOnlyList<Card> topToBottom)
        {
            if (topToBottom == null || topToBottom.Count == 0)
                throw new ArgumentException("Колода не может быть пустой.", nameof(topToBottom));

            var ids = new HashSet<CardId>();
            _cards = new Card[topToBottom.Count];
            for (int i = 0; i < _cards.Length; i++)
            {
                if (!ids.Add(topToBottom[i].Id))
                    throw new ArgumentException($"Идентификатор {topToBottom[i].Id} повторяется.", nameof(topToBottom));
                _cards[i] = topToBottom[i];
            }
        }

        public Card Draw()
        {
            if (_drawnCount >= _cards.Length)
                throw new InvalidOperationException("Колода пуста: добирать уже нечего.");
            // The post-increment returns the current top card, then moves the cursor past it.
            return _cards[_drawnCount++];
        }

        private static Card[] BuildOrdered(DeckSize size)
        {
            Rank[] ranks = RanksOf(size);
            // The array holds 9×4 = 36 cards for the small deck or 13×4 = 52 for the full deck.
            var cards = new Card[ranks.Length * Suits.Length];

            int index = 0;
            foreach (Suit suit in Suits)
            {
                foreach (Rank rank in ranks)
                {
                    // Ids are assigned in suit-major order. In the small deck, the six of clubs
                    // gets id 0 and the six of diamonds gets id 9.
                    cards[index] = new Card(rank, suit, new CardId(index));
                    index++;
                }
            }
            return cards;
        }

        private static Rank[] RanksOf(DeckSize size)
        {
            switch (size)
            {
                case DeckSize.Small36:
                    return SmallDeckRanks;
                case DeckSize.Full52:
                    return FullDeckRanks;
                default:
                    // Reached by DeckSize values outside the two named members.
                    throw new ArgumentOutOfRangeException(
                        nameof(size), size, "Неизвестный размер колоды.");
            }
        }

        // Тасует снизу вверх, меняя каждую карту со случайной из не выше неё.
        private void Shuffle(IRandomSource random)
        {
            // Walks from the bottom and swaps position i with the position returned by
            // random.Next(i + 1). The loop stops before i = 0, which could only swap with itself.
            for (int i = _cards.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                Card temp = _cards[i];
                _cards[i] = _cards[j];
                _cards[j] = temp;
            }
        }
    }
}
