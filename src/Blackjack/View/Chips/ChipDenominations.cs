using System;
using System.Collections.Generic;

namespace Blackjack.View.Chips
{
    /// <summary>
    /// Правило выкладки: сумма — комбинацией номиналов, от крупных к мелким.
    /// Чистый код, без Unity. Обязательное условие: какую бы сумму ни
    /// прислали, она обязана лечь полностью — на столе не может быть фишки
    /// без номинала.
    /// </summary>
    public static class ChipDenominations
    {
        /// <summary>Набор номиналов по умолчанию: 100/25/10/5/1.</summary>
        public static readonly IReadOnlyList<int> Default = new[] { 100, 25, 10, 5, 1 };

        /// <summary>
        /// Раскладывает сумму в стопку фишек: крупные номиналы первыми.
        /// 180 = 100+25+25+25+5. Стопка очищается перед раскладкой.
        /// </summary>
        /// <param name="amount">Сумма ставки, положительная.</param>
        /// <param name="denominations">Набор номиналов от крупного к мелкому.</param>
        /// <param name="stack">Куда класть фишки: снизу вверх. Очищается.</param>
        public static void Split(int amount, IReadOnlyList<int> denominations, List<int> stack)
        {
            // Zero or negative bets are rejected before the stack is touched, so the caller's
            // stack is left as it was.
            if (amount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "Ставка должна быть больше нуля.");
            }

            if (denominations == null || denominations.Count == 0)
            {
                throw new ArgumentException("Набор номиналов пуст: раскладывать не на что.", nameof(denominations));
            }

            if (stack == null)
            {
                throw new ArgumentNullException(nameof(stack));
            }

            // Cleared only after every argument passes, so a rejected call never empties the
            // stack.
            stack.Clear();

            int left = amount;
            // Stops early once nothing is left, so smaller denominations are never checked for a
            // sum already laid out.
            for (int i = 0; i < denominations.Count && left > 0; i++)
            {
                left = TakeChips(left, denominations[i], stack);
            }

            // Остаток некому взять — набор не закрывает сумму: это ошибка набора.
            if (left > 0)
            {
                throw new InvalidOperationException(
                    $"Сумму {amount} нечем выложить: остаток {left} мельче самого мелкого номинала. " +
                    "Набор номиналов обязан закрывать любую сумму, иначе фишки покажут не ту ставку.");
            }
        }

        /// <summary>Берёт из остатка сколько влезает в номинал; возвращает остаток.</summary>
        private static int TakeChips(int left, int denomination, List<int> stack)
        {
            // Zero would loop forever and a negative value would grow the remainder, so both are
            // rejected.
            if (denomination <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(denomination), denomination, "Номинал фишки должен быть больше нуля.");
            }

            while (left >= denomination)
            {
                stack.Add(denomination);
                left -= denomination;
            }

            return left;
        }
    }
}
