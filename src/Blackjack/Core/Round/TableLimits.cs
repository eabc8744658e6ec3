namespace Blackjack.Core.Round
{
    /// <summary>Константы стола, общие для движка и UI.</summary>
    public static class TableLimits
    {
        /// <summary>
        /// Максимальное число мест игроков за столом.
        /// </summary>
        public const int MaxSeats = 5;
    }
}
