namespace Blackjack.Core.Rules
{
    /// <summary>
    /// Получает ли дилер закрытую карту при раздаче.
    /// </summary>
    public enum HoleCardRule
    {
        /// <summary>Американская игра RULE-002–005.</summary>
        American,

        /// <summary>Без закрытой карты (RULE-039).</summary>
        NoHoleCard
    }
}
