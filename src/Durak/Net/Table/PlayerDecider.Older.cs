using System;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>
    /// Место за игрока: ждёт, что пришлют по сети, и ходит вместо него ботом, если вовремя не пришло.
    /// </summary>
    public sealed class PlayerDecider : IDurakDecider
    {
        private readonly IDurakDecider _standIn;
        private readonly double _turnSeconds;
        private readonly Func<double> _clock;
        private bool _isWaiting;
        private bool _hasSubmitted;
        private DurakDecision _submitted;
        private double _deadline;

        public PlayerDecider(int clientId, IDurakDecider standIn, double turnSeconds, Func<double> clock)
        {
            ClientId = clientId;
            _standIn = standIn ?? throw new ArgumentNullException(nameof(standIn));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _turnSeconds = turnSeconds;
        }

        /// <summary>Фаза и сколько секунд даётся на ход — клиенту, чтобы подписать кнопку и таймер.</summary>
        public event Action<GamePhase, double> Asked;

        /// <summary>Решение пришло, но не подошло под закон: клиенту тоже можно ошибиться, так что это не бан.</summary>
        public event Action Rejected;

        public int ClientId { get; }

        /// <summary>
        /// True from the first question about a turn until that turn is decided.
        /// </summary>
        public bool IsWaiting => _isWaiting;

        /// <summary>Решение игрока из сети. Не дождавшись своей очереди — отбрасывается.</summary>
        public void Submit(DurakDecision decision)
        {
            // A decision that arrives outside the player's turn is dropped, so it cannot count for
            // a later turn.
            if (!_isWaiting)
                return;
            // A later submission in the same turn replaces an earlier one that has not been read
            // yet.
            _submitted = decision;
            _hasSubmitted = true;
        }

        public bool TryDecide(DurakTurn turn, out DurakDecision decision)
        {
            var now = _clock();
            // Only the first call for a turn sets the deadline and raises Asked; later polls leave
            // both unchanged.
            StartWaiting(turn, now);

            if (TryTakeSubmitted(turn, out decision))
            {
                _isWaiting = false;
                return true;
            }

            // A rejected submission does not reset the deadline, so the player can send another
            // one within the same time.
            if (now < _deadline)
                return false;

            _isWaiting = false;
            return _standIn.TryDecide(turn, out decision);
        }

        private void StartWaiting(DurakTurn turn, double now)
        {
            if (_isWaiting)
                return;
            _isWaiting = true;
            _hasSubmitted = false;
            _deadline = now + _turnSeconds;
            Asked?.Invoke(turn.Phase, _turnSeconds);
        }

        private bool TryTakeSubmitted(DurakTurn turn, out DurakDecision decision)
        {
            decision = _submitted;
            if (!_hasSubmitted)
                return false;
            // A submission is checked only once, whether or not it is allowed.
            _hasSubmitted = false;

            if (turn.IsAllowed(decision))
                return true;

            Rejected?.Invoke();
            return false;
        }
    }
}
