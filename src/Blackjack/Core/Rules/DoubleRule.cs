namespace Blackjack.Core.Rules
{
    /// <summary>Ограничения на дабл.</summary>
    public enum DoubleRule
    {
        /// <summary>Дабл с любых двух карт.</summary>
        AnyTwoCards,

        /// <summary>Дабл можно только на 9, 10 или 11 очках.</summary>
        NineToEleven,

        /// <summary>Дабл можно только на 10 или 11 очках.</summary>
        TenToEleven
    }
}
