/*
 * Holds one networked player's pending answers for a round. Client RPC handlers store a bet,
 * sit-out, insurance choice or action through the Submit methods. The server polls DecideBet,
 * DecideInsurance and TryGetAction until they return something other than not-ready. Each of the
 * three decisions has its own waiting flag and start time. These are set on the first poll that
 * finds no answer and compared with the one shared timeout on Unity's Time.time. On timeout the
 * bet becomes SitOut, insurance becomes Decline and the turn becomes Stand. Reset clears every
 * pending answer and waiting flag between rounds.
 */
using Blackjack.Core.Betting;
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;
using Blackjack.Core.Round;
using UnityEngine;

namespace Blackjack.Net.Round
{
    // Авторитетный сервер не решает за игрока: действие приходит с его клиента,
    // провайдер лишь хранит ожидание. Не назначил действие за отведённое время —
    // оно решается как Stand.
    public sealed class NetworkPlayerProvider : IActionProvider
    {
        private readonly int _betAmount;
        private readonly float _timeoutSeconds;
        /// <summary>
        /// Set by SubmitAction and only counted while _hasPendingAction is true; a later submission
        /// before the next poll overwrites it.
        /// </summary>
        private PlayerAction _pendingAction;
        private bool _hasPendingAction;
        private float _waitStartedAt;
        private bool _isWaiting;
        private int _pendingBet;
        private bool _hasPendingBet;
        private bool _sitsOut;
        private bool _isWaitingBet;
        private float _betWaitStartedAt;
        private InsuranceDecision _insurance;
        private bool _isWaitingInsurance;
        private float _insuranceWaitStartedAt;

        public NetworkPlayerProvider(int betAmount, float timeoutSeconds)
        {
            _betAmount = betAmount;
            _timeoutSeconds = timeoutSeconds;
        }

        public bool IsWaiting => _isWaiting;

        /// <summary>
        /// Example: with a timeout of 15, a wait started at 100 and Time.time at 110, this gives 5;
        /// Max holds it at 0 once the turn is overdue but has not been polled again.
        /// </summary>
        public float SecondsLeft => _isWaiting ? Mathf.Max(0f, _timeoutSeconds - (Time.time - _waitStartedAt)) : 0f;

        // Команда от клиента: RPC-обработчик кладёт тип действия, сервер спрашивает в TryGetAction.
        public void SubmitAction(PlayerAction action)
        {
            _pendingAction = action;
            _hasPendingAction = true;
        }

        public void Reset()
        {
            _hasPendingAction = false;
            _isWaiting = false;
            _hasPendingBet = false;
            _sitsOut = false;
            _isWaitingBet = false;
            _insurance = InsuranceDecision.NotReady;
            _isWaitingInsurance = false;
        }

        public float BetSecondsLeft => _isWaitingBet ? Mathf.Max(0f, _timeoutSeconds - (Time.time - _betWaitStartedAt)) : 0f;

        // Команда клиента: сумма ставки на следующий раунд, сервер спрашивает в DecideBet.
        public void SubmitBet(int amount)
        {
            _pendingBet = amount;
            _hasPendingBet = true;
        }

        // Команда клиента: не играть следующий раунд.
        public void SubmitSitOut() => _sitsOut = true;

        public BetDecision DecideBet(Seat seat, RulesConfig rules, out Bet bet)
        {
            bet = default;

            // A sit-out wins over a submitted bet, and _hasPendingBet is not cleared here, so such
            // a bet stays pending for the next call.
            if (_sitsOut)
            {
                _sitsOut = false;
                _isWaitingBet = false;
                return BetDecision.SitOut;
            }

            if (_hasPendingBet)
            {
                _hasPendingBet = false;
                // A rejected amount is consumed and the method falls through to waiting without
                // restarting the clock: with MinBet 10, a submitted 5 is dropped and the client
                // has only the remaining time to send another.
                if (IsBetAllowed(_pendingBet, seat, rules))
                {
                    bet = new Bet(_pendingBet);
                    _isWaitingBet = false;
                    return BetDecision.Placed;
                }
            }

            if (!_isWaitingBet)
            {
                _isWaitingBet = true;
                _betWaitStartedAt = Time.time;
            }

            if (Time.time - _betWaitStartedAt < _timeoutSeconds) return BetDecision.NotReady;

            _isWaitingBet = false;
            return BetDecision.SitOut;
        }

        private static bool IsBetAllowed(int amount, Seat seat, RulesConfig rules) =>
            amount >= rules.MinBet && amount <= rules.MaxBet && seat.Bankroll.CanAfford(amount);

        // Команда клиента: взял страховку или нет.
        public void SubmitInsurance(bool take) =>
            _insurance = take ? InsuranceDecision.Take : InsuranceDecision.Decline;

        public InsuranceDecision DecideInsurance(in TurnContext context)
        {
            // An answer submitted before the first poll is returned at once, without ever starting
            // a wait.
            if (_insurance != InsuranceDecision.NotReady)
            {
                var decision = _insurance;
                _insurance = InsuranceDecision.NotReady;
                _isWaitingInsurance = false;
                return decision;
            }

            if (!_isWaitingInsurance)
            {
                _isWaitingInsurance = true;
                _insuranceWaitStartedAt = Time.time;
            }

            if (Time.time - _insuranceWaitStartedAt < _timeoutSeconds) return InsuranceDecision.NotReady;

            _isWaitingInsurance = false;
            return InsuranceDecision.Decline;
        }

        // True, когда есть решение для RoundEngine. False — ответа пока нет или
        // действие недопустимо: RoundEngine спросит снова, пока не получит ответ.
        public bool TryGetAction(in TurnContext context, out PlayerAction action)
        {
            if (_hasPendingAction)
            {
                action = _pendingAction;
                _hasPendingAction = false;

                // Клиент мог прислать что угодно — проверяем допустимость здесь.
                if (!context.IsAllowed(action))
                {
                    // The invalid action is discarded but the wait clock keeps running, so
                    // repeated bad submissions cannot stretch the turn past the timeout.
                    action = PlayerAction.Stand;
                    return false;
                }

                _isWaiting = false;
                return true;
            }

            if (!_isWaiting)
            {
                _isWaiting = true;
                _waitStartedAt = Time.time;
            }

            // Таймаут хода: сбрасываем ожидание, чтобы обратный отсчёт следующего
            // хода не стартовал с устаревшей точки.
            if (Time.time - _waitStartedAt >= _timeoutSeconds)
            {
                action = PlayerAction.Stand;
                _isWaiting = false;
                return true;
            }

            // Stand here only fills the out parameter; returning false tells the caller to ignore
            // it and poll again.
            action = PlayerAction.Stand;
            return false;
        }
    }
}
