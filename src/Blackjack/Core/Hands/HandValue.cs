using System;
using System.Collections.Generic;
using Platform.Cards;

namespace Blackjack.Core.Hands
{
    /// <summary>
    /// Чистый расчёт суммы руки. Без зависимости от столов: одно и то же
    /// считают место игрока, дилер и расчётчик.
    /// </summary>
    public static class HandValue
    {
        public const int MaxValue = 21;

        private const int AceHighValue = 11;
        private const int AceLowValue = 1;
        private const int FaceCardValue = 10;

        public static int GetCardValue(Rank rank)
        {
            if (rank == Rank.Ace)
                return AceHighValue;
            // Ranks below 10 count as their number. Everything from 10 upward counts 10.
            return (int)rank < FaceCardValue ? (int)rank : FaceCardValue;
        }

        /// <summary>
        /// Лучшая сумма руки: туз считается 11, пока это не даёт перебора, иначе 1.
        /// </summary>
        public static int GetBestValue(IReadOnlyList<Card> cards)
        {
            Evaluate(cards, out int total, out _);
            return total;
        }

        /// <summary>
        /// Рука мягкая, когда в ней есть туз, который ещё считается 11 без перебора.
        /// Пример: A + 6 — мягкие 17.
        /// </summary>
        public static bool IsSoft(IReadOnlyList<Card> cards)
        {
            Evaluate(cards, out _, out bool soft);
            return soft;
        }

        public static bool IsBust(IReadOnlyList<Card> cards) => GetBestValue(cards) > MaxValue;

        private static void Evaluate(IReadOnlyList<Card> cards, out int total, out bool isSoft)
        {
            if (cards == null)
                throw new ArgumentNullException(nameof(cards));

            total = 0;
            int aces = 0;
            for (int i = 0; i < cards.Count; i++)
            {
                int value = GetCardValue(cards[i].Rank);
                if (value == AceHighValue)
                    aces++;
                total += value;
            }

            // Each step turns one ace from 11 into 1. A + A + 9 gives 31, then 21, with one ace
            // still counting 11.
            while (total > MaxValue && aces > 0)
            {
                // This subtracts 10 because 11 − 1 = 10, not because of face cards.
                total -= FaceCardValue;
                aces--;
            }

            // Soft means an ace still counts 11. A + 6 is soft 17, while A + 6 + 10 becomes a hard
            // 17.
            isSoft = aces > 0 && total <= MaxValue;
        }
    }
}
