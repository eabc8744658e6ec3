namespace Blackjack.Core.Round
{
    /// <summary>Фазы раунда. Порядок — см. docs/RULES.md, диаграмма фаз.</summary>
    public enum RoundPhase
    {
        /// <summary>Раунд ещё не начат.</summary>
        Idle,

        /// <summary>Провайдеров просят сделать ставки за каждым местом.</summary>
        Betting,

        /// <summary>Раздача: по одной карте всем, по одной дилеру, повторить.</summary>
        Dealing,

        /// <summary>Окно страховки, если дилер открылся тузом (RULE-034–036).</summary>
        Insurance,

        /// <summary>Ходы игроков.</summary>
        PlayerTurns,

        /// <summary>Ход дилера: добор по правилам стола.</summary>
        DealerTurn,

        /// <summary>Расчёт выплат; после него раунд переходит в Finished.</summary>
        Settlement,

        /// <summary>Раунд завершён.</summary>
        Finished
    }
}
