namespace Blackjack.Core.Rules
{
    /// <summary>
    /// Что дилер делает с мягкой 17 (туз считается за 11) (RULE-018, RULE-040).
    /// </summary>
    public enum Soft17Rule
    {
        /// <summary>Дилер стоит на soft 17 (RULE-018).</summary>
        Stand,

        /// <summary>Дилер добирает на soft 17 (RULE-040).</summary>
        Hit
    }
}
