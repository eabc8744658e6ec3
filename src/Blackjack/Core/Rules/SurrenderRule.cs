namespace Blackjack.Core.Rules
{
    /// <summary>
    /// Разрешена ли сдача: поздняя (late) или ранняя (early) (RULE-032, RULE-033).
    /// </summary>
    public enum SurrenderRule
    {
        /// <summary>Сдачи нет.</summary>
        None,

        /// <summary>Late surrender RULE-032.</summary>
        Late,

        /// <summary>Early surrender RULE-033.</summary>
        Early
    }
}
