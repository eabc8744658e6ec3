/*
 * Wraps another decider and delays its answer so a bot seems to think. The first poll of a turn
 * records a start time and asks the inner decider for a plan. The plan is returned only once the
 * think time has passed. While thinking, it exposes a pointing value taken from where the plan's
 * first card sits in the hand.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Client;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>
    /// Решатель, который для наблюдателя выглядит думающим: показывает на
    /// карту, думает и только потом ходит. Сам не знает про сеть.
    /// </summary>
    public sealed class ThinkingDecider : IDurakDecider
    {
        /// <summary>
        /// Optional turns wait this many times longer than required ones.
        /// </summary>
        public const double OptionalThinkFactor = 3;

        readonly IDurakDecider _inner;
        readonly double        _thinkSeconds;
        readonly Func<double>   _clock;

        double _startedAt;
        bool   _isThinking;

        bool   _hasPlan;
        DurakDecision _plan;
        int    _planVersion = -1;
        short  _pointing    = CardPointing.None;

        public ThinkingDecider(IDurakDecider inner, double thinkSeconds, Func<double> clock)
        {
            _inner       = inner       ?? throw new ArgumentNullException(nameof(inner));
            _clock       = clock       ?? throw new ArgumentNullException(nameof(clock));
            _thinkSeconds = thinkSeconds;
        }

        /// <summary>
        /// На какую карту указать прямо сейчас: пока решатель ещё думает над
        /// ходом, иначе ничего.
        /// </summary>
        public short Pointing => _isThinking ? _pointing : CardPointing.None;

        public bool TryDecide(DurakTurn turn, out DurakDecision decision)
        {
            var now = _clock();

            if (!_isThinking)
            {
                _isThinking  = true;
                _startedAt   = now;
                // Forces a fresh plan even if the next turn reuses the last version number.
                _planVersion = -1; // и план свежий: ему может под руку попасть тот же ход
            }

            // A new version during the wait replans but keeps the original start time.
            if (turn.Version != _planVersion) Plan(turn);

            // Example: with 1.5 s think time a required turn waits 1.5 s and an optional one 4.5
            // s.
            var minThink = turn.IsRequired ? _thinkSeconds : _thinkSeconds * OptionalThinkFactor;

            decision = _plan;
            if (now - _startedAt < minThink) return false;

            _isThinking = false;
            // If the inner decider had no plan, false comes back after the wait and the next poll
            // starts a new thinking period.
            return _hasPlan;
        }

        void Plan(DurakTurn turn)
        {
            _planVersion = turn.Version;
            _hasPlan = _inner.TryDecide(turn, out _plan);

            // No plan, or a plan without cards, points at nothing.
            _pointing = _hasPlan && _plan.Cards.Count > 0
                ? CardPointing.Of(IndexInHand(turn.Hand, _plan.Cards[0]), turn.Hand.Count)
                : CardPointing.None;
        }

        /// <summary>
        /// Карта решения по Id, а не по значению: карты в руке могут быть
        /// разными экземплярами равных по значению, и только Id одинаков у взятой
        /// и у той же руки.
        /// </summary>
        static int IndexInHand(IReadOnlyList<Platform.Cards.Card> hand, Platform.Cards.Card card)
        {
            for (var i = 0; i < hand.Count; i++)
                if (hand[i].Id == card.Id) return i;
            return -1;
        }
    }
}
