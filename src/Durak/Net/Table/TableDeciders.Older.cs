using System;
using System.Collections.Generic;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>Решающий каждого места — человеческого, когда игрок пришёл, и ботовского, когда его нет.</summary>
    public sealed class TableDeciders
    {
        /// <summary>Сиденье свободно: за него играет бот.</summary>
        public const int NoPlayer = -1;

        private readonly IDurakDecider[] _bots;
        private readonly PlayerDecider[] _players;
        private readonly IDurakDecider[] _current;
        /// <summary>
        /// Takes the seat and the client id and returns the player decider for that seat.
        /// </summary>
        private readonly Func<int, int, PlayerDecider> _newPlayer;

        public TableDeciders(int seatCount, Func<int, IDurakDecider> newBot, Func<int, int, PlayerDecider> newPlayer)
        {
            if (newBot == null)
                throw new ArgumentNullException(nameof(newBot));
            _newPlayer = newPlayer ?? throw new ArgumentNullException(nameof(newPlayer));
            _bots = new IDurakDecider[seatCount];
            _players = new PlayerDecider[seatCount];
            _current = new IDurakDecider[seatCount];

            // Every seat starts with its bot, and its bot is kept for when the seat is left.
            for (var seat = 0; seat < seatCount; seat++)
            {
                // A null bot fails here, not later in a game.
                _bots[seat] = newBot(seat) ?? throw new InvalidOperationException($"Для места {seat} не создан бот.");
                _current[seat] = _bots[seat];
            }
        }

        /// <summary>Решающие в том виде, как их подшивают в игру.</summary>
        public IReadOnlyList<IDurakDecider> Current => _current;

        public PlayerDecider PlayerAt(int seat)
        {
            return _players[seat];
        }

        /// <summary>
        /// Сверяет места с тем, кто где сейчас сидит, и сообщает о каждом сменившемся решающем.
        /// </summary>
        public void Sync(IReadOnlyList<int> clientAtSeat, Action<int, IDurakDecider> changed)
        {
            for (var seat = 0; seat < _current.Length; seat++)
            {
                var decider = Resolve(seat, clientAtSeat[seat]);
                // Compares by reference, so changed is called only when a seat really gets a
                // different decider.
                if (!ReferenceEquals(decider, _current[seat]))
                {
                    _current[seat] = decider;
                    changed(seat, decider);
                }
            }
        }

        private IDurakDecider Resolve(int seat, int clientId)
        {
            if (clientId == NoPlayer)
            {
                _players[seat] = null; // вышел — место снова ботовское, если решит вернуться, начнёт заново
                return _bots[seat];
            }

            // The same client keeps the same PlayerDecider, so a turn it is waiting on is not
            // reset by each Sync.
            if (_players[seat] == null || _players[seat].ClientId != clientId)
                _players[seat] = _newPlayer(seat, clientId);
            return _players[seat];
        }
    }
}
