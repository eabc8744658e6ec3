/*
 * Holds a fixed array of cards and a count of how many have been drawn. Drawing reads forward
 * through the array and never removes anything. One constructor builds a 36- or 52-card deck in
 * suit and rank order, numbering ids by position, then shuffles it in place. The other takes a
 * given top-to-bottom order and only checks that it is non-empty with unique ids. Bottom always
 * reads the last slot, whether or not that card has been drawn.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Cards
{
    /// <summary>
    /// The shuffled stock, ordered: <c>Draw</c> takes from the top.
    /// </summary>
    public sealed class DurakDeck
    {
        /// <summary>
        /// Nine ranks times four suits gives the 36-card deck.
        /// </summary>
        private static readonly Rank[] SmallDeckRanks =
        {
            Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine, Rank.Ten, Rank.Jack, Rank.Queen, Rank.King, Rank.Ace,
        };

        /// <summary>
        /// Thirteen ranks times four suits gives the 52-card deck.
        /// </summary>
        private static readonly Rank[] FullDeckRanks =
        {
            Rank.Two, Rank.Three, Rank.Four, Rank.Five, Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine,
            Rank.Ten, Rank.Jack, Rank.Queen, Rank.King, Rank.Ace,
        };

        /// <summary>
        /// This order fixes the ids: in the small deck, Clubs take ids 0 to 8, so the Six of Spades
        /// gets id 9.
        /// </summary>
        private static readonly Suit[] Suits = { Suit.Clubs, Suit.Spades, Suit.Diamonds, Suit.Hearts };

        private readonly Card[] _cards;
        /// <summary>
        /// Also the index of the next card to draw.
        /// </summary>
        private int _drawnCount;

        public DurakDeck(DeckSize size, IRandomSource random)
        {
            if (random == null)
            {
                throw new ArgumentNullException(nameof(random));
            }
            // Ids are assigned before the shuffle, so each id stays with its card while positions
            // change.
            _cards = BuildOrdered(size);
            Shuffle(random);
        }

        public DurakDeck(IReadOnlyList<Card> topToBottom)
        {
            if (topToBottom == null || topToBottom.Count == 0)
            {
                throw new ArgumentException("Колода не может быть пустой.", nameof(topToBottom));
            }
            // Only ids are checked for repeats; rank and suit are not compared.
            var ids = new HashSet<CardId>();
            _cards = new Card[topToBottom.Count];
            for (int index = 0; index < _cards.Length; index++)
            {
                if (!ids.Add(topToBottom[index].Id))
                {
                    throw new ArgumentException($"Идентификатор {topToBottom[index].Id} повторяется.", nameof(topToBottom));
                }
                // Cards are copied into the deck's own array, so later changes to the caller's
                // list do not reach the deck.
                _cards[index] = topToBottom[index];
            }
        }

        public int TotalCount => _cards.Length;
        public int RemainingCount => _cards.Length - _drawnCount;
        /// <summary>
        /// Reads the last slot regardless of draws, so after the final Draw it returns the card
        /// just drawn.
        /// </summary>
        public Card Bottom => _cards[_cards.Length - 1];

        public Card Draw()
        {
            if (_drawnCount >= _cards.Length)
            {
                throw new InvalidOperationException("Колода пуста: добирать уже нечего.");
            }
            // The post-increment returns the current top card and advances the count in one step.
            return _cards[_drawnCount++];
        }

        private static Card[] BuildOrdered(DeckSize size)
        {
            Rank[] ranks = RanksOf(size);
            var cards = new Card[ranks.Length * Suits.Length];
            int cursor = 0;
            foreach (Suit suit in Suits)
            {
                foreach (Rank rank in ranks)
                {
                    // cursor is both the array slot and the new card's id, so ids run from 0 to
                    // count-1.
                    cards[cursor] = new Card(rank, suit, new CardId(cursor));
                    cursor++;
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
                    throw new ArgumentOutOfRangeException(nameof(size), size, "Неизвестный размер колоды.");
            }
        }

        private void Shuffle(IRandomSource random)
        {
            // Fisher–Yates pattern: walk from the last slot down to slot 1, swapping each with a
            // slot chosen by random.Next(index + 1). Slot 0 needs no turn of its own because
            // earlier swaps already reach it.
            for (int index = _cards.Length - 1; index > 0; index--)
            {
                int other = random.Next(index + 1);
                Card swap = _cards[index];
                _cards[index] = _cards[other];
                _cards[other] = swap;
            }
        }
    }
}
