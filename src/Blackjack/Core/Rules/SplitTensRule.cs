namespace Blackjack.Core.Rules
{
    /// <summary>
    /// Что считается разделяемой парой среди карт со значением 10: любые две такие карты
    /// или только карты одного старшинства.
    /// </summary>
    public enum SplitTensRule
    {
        /// <summary>Любые две карты со значением 10 (RULE-020).</summary>
        SameValue,

        /// <summary>Только карты одного старшинства (K+K, но не K+Q).</summary>
        SameRank
    }
}
