namespace Durak.View.Table
{
    using Durak.Core.Game;
    using Platform.Cards;
    using System.Collections.Generic;

    /// <summary>
    /// Какое решение значит выбранная карта в текущей фазе партии.
    /// </summary>
    public static class DurakMoveChoice
    {
        /// <summary>Пара не выбрана.</summary>
        public const int NoPair = -1;

        /// <summary>
        /// Что значит карта для текущей фазы; <c>false</c> — ход такой не бывает.
        /// </summary>
        public static bool TryForCard(
            GamePhase phase, Card card, int selectedPair, bool transfer, out DurakDecision decision)
        {
            // Any phase not listed here yields no move.
            switch (phase)
            {
                case GamePhase.Attack:
                    decision = DurakDecision.Attack(card);
                    return true;

                case GamePhase.ThrowIn:
                    decision = DurakDecision.ThrowIn(card);
                    return true;

                case GamePhase.Defence:
                    // Перевод не требует выбранной пары, отбой — требует.
                    if (transfer)
                    {
                        decision = DurakDecision.Transfer(card);
                        return true;
                    }

                    // Without a selected pair a defence card means nothing, so the click is
                    // refused rather than guessing a pair.
                    if (selectedPair != NoPair)
                    {
                        decision = DurakDecision.Defend(selectedPair, card);
                        return true;
                    }

                    break;
            }

            decision = default;
            return false;
        }

        /// <summary>
        /// Номер первой не побитой пары; <see cref="NoPair"/> — побито всё.
        /// </summary>
        public static int FirstOpenPair(IReadOnlyList<Durak.Core.Bouts.BoutPair> table)
        {
            // Pairs are checked in table order, so the lowest-numbered open pair is returned; an
            // empty table gives NoPair.
            for (var i = 0; i < table.Count; i++)
            {
                if (!table[i].IsBeaten)
                {
                    return i;
                }
            }

            return NoPair;
        }
    }
}
