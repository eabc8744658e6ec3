using System;
using Platform.Cards;

namespace Blackjack.Core.Cards
{
    /// <summary>
    /// Башмак: одна или несколько колод, которые тасуются вместе в начале.
    /// Отсечка определяет, когда после текущего раунда башмак надо перетасовать заново.
    /// Количество колод — параметр (см. docs/RULES.md, RULE-043).
    /// </summary>
    public sealed class Shoe : ICardSource
    {
        private readonly Card[] _cards;
        private readonly IRandomSource _random;
        private readonly int _cutIndex;
        private int _drawnCount;

        /// <param name="deckCount">Сколько 52-карточных колод в башмаке (минимум одна).</param>
        /// <param name="penetration">
        /// На какой доле башмака после раунда требуется перетасовка. 0.75 = вытащены
        /// три четверти башмака.
        /// </param>
        /// <param name="random">Источник случайности; в тестах — с предсказуемым порядком.</param>
        public Shoe(int deckCount, float penetration, IRandomSource random)
        {
            if (deckCount < 1)
                throw new ArgumentOutOfRangeException(nameof(deckCount),
                    deckCount, "В башмаке должна быть хотя бы одна колода.");
            // Zero is rejected because a cut index of 0 would ask for a shuffle before the first
            // card.
            if (penetration <= 0f || penetration > 1f)
                throw new ArgumentOutOfRangeException(nameof(penetration),
                    penetration, "Отсечка задаётся долей от нуля до единицы.");

            _random = random ?? throw new ArgumentNullException(nameof(random));
            _cards = BuildOrderedShoe(deckCount);
            // Truncates toward zero: one deck (52 cards) at 0.75 gives a cut index of 39, so
            // NeedsShuffle turns true after the 39th draw.
            _cutIndex = (int)(_cards.Length * penetration);

            Shuffle();
        }

        public int RemainingCount => _cards.Length - _drawnCount;

        public int TotalCount => _cards.Length;

        /// <summary>True, когда достигнута отсечка; перетасовку выполняет вызывающий код.</summary>
        public bool NeedsShuffle => _drawnCount >= _cutIndex;

        public Card Draw()
        {
            // Draw never reshuffles by itself; the caller has to check NeedsShuffle between
            // rounds.
            if (_drawnCount >= _cards.Length)
                throw new InvalidOperationException(
                    "Башмак пуст. Отсечка должна была потребовать тасовку раньше — проверь раунд-луп.");

            Card card = _cards[_drawnCount];
            _drawnCount++;
            return card;
        }

        public void Shuffle()
        {
            for (int i = _cards.Length - 1; i > 0; i--)
            {
                // Fisher-Yates: j is drawn from 0..i inclusive, so a card may stay in place;
                // narrowing the range to i would bias the order.
                int j = _random.Next(i + 1);
                Card swap = _cards[i];
                _cards[i] = _cards[j];
                _cards[j] = swap;
            }

            // Resets the draw position, so every card, including those already dealt, goes back
            // into play after a shuffle.
            _drawnCount = 0;
        }

        private static Card[] BuildOrderedShoe(int deckCount)
        {
            Suit[] suits = (Suit[])Enum.GetValues(typeof(Suit));
            Rank[] ranks = (Rank[])Enum.GetValues(typeof(Rank));
            var cards = new Card[deckCount * suits.Length * ranks.Length];

            int index = 0;
            for (int deck = 0; deck < deckCount; deck++)
            {
                index = AppendDeck(cards, index, suits, ranks);
            }

            return cards;
        }

        private static int AppendDeck(Card[] cards, int index, Suit[] suits, Rank[] ranks)
        {
            foreach (Suit suit in suits)
            {
                foreach (Rank rank in ranks)
                {
                    // Card ids run over the whole shoe, 0 to TotalCount-1, so cards of equal rank
                    // and suit from different decks stay distinct.
                    cards[index] = new Card(rank, suit, new CardId(index));
                    index++;
                }
            }

            return index;
        }
    }
}
