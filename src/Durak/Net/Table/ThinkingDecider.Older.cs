/*
 * Delays an inner decider. The first TryDecide of a wait records the clock time, and calls return
 * false with a default decision until thinkSeconds have passed. Only then is the inner decider
 * asked.
 */
using System;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>
    /// Обёртка над ботом: прежде чем решить, он «думает» заданное число секунд,
    /// чтобы игрок успевал следить за партией.
    /// </summary>
    public sealed class ThinkingDecider : IDurakDecider
    {
        private readonly IDurakDecider _inner;
        private readonly double _thinkSeconds;
        private readonly Func<double> _clock;
        private double _startedAt;
        private bool _isThinking;

        public ThinkingDecider(IDurakDecider inner, double thinkSeconds, Func<double> clock)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _thinkSeconds = thinkSeconds;
        }

        public bool TryDecide(DurakTurn turn, out DurakDecision decision)
        {
            var now = _clock();
            if (!_isThinking)
            {
                _isThinking = true;
                _startedAt = now;
            }

            // Example: with thinkSeconds 1.5 started at 10.0, this returns false at 11.4 and asks
            // the inner decider at 11.5.
            if (now - _startedAt < _thinkSeconds)
            {
                decision = default;
                return false;
            }

            // The flag is cleared first, so a false from the inner decider starts a fresh delay on
            // the next call.
            _isThinking = false;
            return _inner.TryDecide(turn, out decision);
        }
    }
}
