namespace Blackjack.Core.Round
{
    /// <summary>
    /// Решения, которые игрок может принять в свой ход. Страховка — это не
    /// <see cref="PlayerAction"/> хода, а отдельное решение о дополнительной ставке
    /// (см. RULE-035–036, docs/RULES.md).
    /// </summary>
    public enum PlayerAction
    {
        /// <summary>Взять ещё карту.</summary>
        Hit,

        /// <summary>Остановиться на текущих очках.</summary>
        Stand,

        /// <summary>Удвоить ставку и взять ровно одну карту.</summary>
        Double,

        /// <summary>Разделить пару на две руки.</summary>
        Split,

        /// <summary>Сдаться и сохранить половину ставки.</summary>
        Surrender
    }
}
