namespace Blackjack.Core.Rules
{
    /// <summary>Выплата за блэкджек. 3:2 — RULE-025.</summary>
    public enum BlackjackPayout
    {
        /// <summary>3:2 за блэкджек (RULE-025).</summary>
        ThreeToTwo,

        /// <summary>6:5. Выигрыш = ставка * 6 / 5.</summary>
        SixToFive,

        /// <summary>1:1.</summary>
        EvenMoney
    }
}
