/*
 * Wraps another IActionProvider and delays only turn actions. Bets and insurance pass straight
 * through. TryGetAction reports no action until the think time has elapsed since the first poll of
 * the current wait, then asks the inner provider. It expects to be polled repeatedly, and the
 * timer uses Time.time.
 */
using Blackjack.Core.Betting;
using Blackjack.Core.Round;
using Blackjack.Core.Rules;
using UnityEngine;

namespace Blackjack.Net.Round
{
    /// <summary>
    /// Дает боту подумать перед каждым решением: ход отдается только после паузы
    /// в заданное число секунд, ставка и страховка - сразу.
    ///
    /// Таймер - UnityEngine.Time.time.
    /// </summary>
    public sealed class ThinkingProvider : IActionProvider
    {
        private readonly IActionProvider _inner;
        private readonly float _thinkSeconds;

        private float _startedAt;
        /// <summary>
        /// Starts the timer on the first poll of a decision and is cleared once the pause ends, so
        /// the next decision gets a fresh timer.
        /// </summary>
        private bool _isThinking;

        public ThinkingProvider(IActionProvider inner, float thinkSeconds)
        {
            _inner = inner;
            _thinkSeconds = thinkSeconds;
        }

        public BetDecision DecideBet(Seat seat, RulesConfig rules, out Bet bet)
        {
            return _inner.DecideBet(seat, rules, out bet);
        }

        public InsuranceDecision DecideInsurance(in TurnContext context)
        {
            return _inner.DecideInsurance(in context);
        }

        public bool TryGetAction(in TurnContext context, out PlayerAction action)
        {
            if (!_isThinking)
            {
                _isThinking = true;
                _startedAt = Time.time;
            }

            // With thinkSeconds 1.5 and a first poll at Time.time 10.0, polls before 11.5 return
            // false; the poll at 11.5 or later reaches the inner provider. Zero or a negative
            // value means no pause.
            if (Time.time - _startedAt < _thinkSeconds)
            {
                // The out parameter must be assigned; the false return marks this value as no
                // decision.
                action = PlayerAction.Stand;
                return false;
            }

            // Cleared before the inner call, so if the inner provider also returns false, the next
            // poll starts a whole new pause.
            _isThinking = false;
            return _inner.TryGetAction(in context, out action);
        }
    }
}
