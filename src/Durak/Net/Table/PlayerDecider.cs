using System;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>
    /// Решатель живого игрока. Общения по сети у него нет — решения приходят
    /// через <see cref="Submit"/>, а о ходах он извещает событием
    /// <see cref="Asked"/>.
    ///
    /// Если обязательного решения нет за отведённое на ход время, за игрока
    /// действует запасной решатель, и партия продолжается: человек, который
    /// ушёл посреди партии, не должен её подвешивать.
    /// </summary>
    public sealed class PlayerDecider : IDurakDecider
    {
        readonly IDurakDecider _standIn;
        readonly double _turnSeconds;
        readonly Func<double> _clock;

        bool _isWaiting;
        /// <summary>
        /// Version of the turn the current deadline belongs to; a new version restarts the timer.
        /// </summary>
        int _waitingVersion;

        /// <summary>
        /// One-slot mailbox: a later Submit overwrites an earlier one that has not been read.
        /// </summary>
        bool _hasSubmitted;
        int _submittedVersion;
        DurakDecision _submitted;

        double _deadline;

        /// <param name="turnSeconds">Сколько у человека времени на решение.</param>
        public PlayerDecider(int clientId, IDurakDecider standIn, double turnSeconds, Func<double> clock)
        {
            ClientId = clientId;
            _standIn = standIn ?? throw new ArgumentNullException(nameof(standIn));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _turnSeconds = turnSeconds;
        }

        /// <summary>Клиент, которому принадлежит это место: защита от дубля захвата.</summary>
        public int ClientId { get; }

        /// <summary>
        /// Над игроком сейчас ждёт человек; хозяин по этому знает, кого показать
        /// мыслящим.
        /// </summary>
        public bool IsWaiting => _isWaiting;

        /// <summary>
        /// Пришёл ответ игрока. Принят он будет, только если подходит к ходу,
        /// которого ждёт решатель.
        /// </summary>
        public void Submit(DurakDecision decision, int version)
        {
            _submitted       = decision;
            _submittedVersion = version;
            _hasSubmitted    = true;
        }

        public bool TryDecide(DurakTurn turn, out DurakDecision decision)
        {
            var now = _clock();
            // Runs before the submission check, so a new turn gets its deadline and Asked even
            // when an answer is already waiting.
            FollowWaiting(turn, now);

            if (TryTakeSubmitted(turn, out decision))
            {
                _isWaiting = false;
                return true;
            }

            // Optional turns never time out and wait for the player. Example: with 20 s per turn
            // asked at t = 100, polls before t = 120 return false.
            if (!turn.IsRequired || now < _deadline)
                return false;

            // Решение так и не пришло — ход делает запасной решатель.
            _isWaiting = false;
            return _standIn.TryDecide(turn, out decision);
        }

        void FollowWaiting(DurakTurn turn, double now)
        {
            if (!turn.IsRequired)
            {
                _isWaiting = false;
                return;
            }

            // Same turn still pending, so the original deadline is kept and repeated polls do not
            // extend it.
            if (_isWaiting && _waitingVersion == turn.Version) return;

            _isWaiting      = true;
            _waitingVersion = turn.Version;
            _deadline       = now + _turnSeconds;
            Asked?.Invoke(turn.Phase, _turnSeconds);
        }

        bool TryTakeSubmitted(DurakTurn turn, out DurakDecision decision)
        {
            decision = _submitted;
            if (!_hasSubmitted) return false;

            // A submission is used up on the first poll, whether it is accepted or not.
            _hasSubmitted = false;
            // A Take decision is accepted whatever version it carries, other kinds only
            // for the current version; all must still pass IsAllowed.
            if ((_submittedVersion == turn.Version ||
                 decision.Kind == DecisionKind.Take) &&
                turn.IsAllowed(decision))
                return true;

            Rejected?.Invoke();
            return false;
        }

        /// <summary>
        /// Игроку пора решать: фаза хода и сколько секунд у него на решение.
        /// </summary>
        public event Action<GamePhase, double> Asked;

        /// <summary>
        /// Присланное решение не подошло к текущему ходу и не принято.
        /// </summary>
        public event Action Rejected;
    }
}
