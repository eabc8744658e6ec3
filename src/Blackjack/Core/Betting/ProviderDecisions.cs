using Blackjack.Core.Round;

namespace Blackjack.Core.Betting
{
    /// <summary>Ответ провайдера на решение о ставке.</summary>
    public enum BetDecision
    {
        /// <summary>Провайдер ещё не отдал решение (для человека — ждём ввода).</summary>
        NotReady,

        /// <summary>Игрок за этим столом пропускает круг.</summary>
        SitOut,

        /// <summary>Нужно прочитать <c>out Bet</c>.</summary>
        Placed
    }

    /// <summary>Ответ провайдера на страховку.</summary>
    public enum InsuranceDecision
    {
        /// <summary>
        /// NotReady means the decision is still awaited and must not be read as Decline; the engine
        /// has to ask again.
        /// </summary>
        NotReady,
        Decline,
        Take
    }
}
