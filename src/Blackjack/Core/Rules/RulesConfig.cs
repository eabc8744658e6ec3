/*
 * Правила стола: колоды, отсечка, лимиты ставок и варианты правил. Создаётся со значениями
 * по умолчанию и проверяется Validate() до того, как из него строят башмак и раунд.
 */
using System;

namespace Blackjack.Core.Rules
{
    public sealed class RulesConfig
    {
        public int DeckCount { get; set; } = 6;

        /// <summary>Доля башмака, после которой нужна перетасовка (0.75 — три четверти).</summary>
        public float Penetration { get; set; } = 0.75f;

        public int MinBet { get; set; } = 10;
        public int MaxBet { get; set; } = 500;

        public BlackjackPayout Payout { get; set; } = BlackjackPayout.ThreeToTwo;

        /// <summary>Страховка при тузе у дилера (RULE-034–036).</summary>
        public bool InsuranceOffered { get; set; } = true;

        /// <summary>Можно ли добирать к тузу после сплита.</summary>
        public bool HitSplitAcesAllowed { get; set; }

        /// <summary>Платить ли 21 из двух карт после сплита как блэкджек.</summary>
        public bool SplitHandTwentyOneIsBlackjack { get; set; }

        public Soft17Rule DealerSoft17 { get; set; } = Soft17Rule.Stand;
        public SurrenderRule Surrender { get; set; } = SurrenderRule.Late;
        public DoubleRule DoubleRule { get; set; } = DoubleRule.AnyTwoCards;
        public SplitTensRule SplitTensRule { get; set; } = SplitTensRule.SameValue;

        /// <summary>Бросает, если из этих правил нельзя собрать башмак или принять ставку.</summary>
        public void Validate()
        {
            if (DeckCount < 1)
                throw new InvalidOperationException($"Колод в башмаке {DeckCount}, нужна хотя бы одна.");
            if (Penetration <= 0f || Penetration > 1f)
                throw new InvalidOperationException($"Отсечка {Penetration} вне (0; 1].");
            if (MinBet <= 0 || MaxBet < MinBet)
                throw new InvalidOperationException($"Лимиты ставок {MinBet}…{MaxBet} не годятся.");
        }
    }
}
