using Blackjack.Core.Betting;
using Blackjack.Core.Rules;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Источник решений игрока: бот или человек. Движок не знает, кто за столом,
    /// он только задаёт вопрос через <see cref="TurnContext"/> и получает ответ.
    /// </summary>
    public interface IActionProvider
    {
        /// <summary>
        /// Решение о ставке на новый круг. Возвращает, сделал ли игрок ставку на этот круг
        /// (<see cref="BetDecision.Placed"/> + <paramref name="bet"/>).
        /// </summary>
        BetDecision DecideBet(Seat seat, RulesConfig rules, out Bet bet);

        /// <summary>Решение о страховке, когда дилер открылся тузом (RULE-034–036).</summary>
        InsuranceDecision DecideInsurance(in TurnContext context);

        /// <summary>
        /// Ход игрока. <c>false</c> — провайдер ещё не отдал решение (для
        /// человеческого ввода); в ботовом режиме всегда <c>true</c>.
        /// </summary>
        bool TryGetAction(in TurnContext context, out PlayerAction action);
    }
}
