/*
 * Keeps a bot for each seat, created once at construction, and a player decider created when a
 * client takes the seat, and tracks which of them currently decides. Sync compares each seat's
 * client id with the stored state and reports every seat whose decider changed through the
 * callback.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Game;

namespace Durak.Net.Table
{
    /// <summary>
    /// Кто сейчас думает над каждым местом — бот или подключившийся игрок — и
    /// когда его заменить.
    /// </summary>
    public sealed class TableDeciders
    {
        /// <summary>
        /// Client id that marks a seat with no client.
        /// </summary>
        public const int NoPlayer = -1;

        readonly IDurakDecider[] _bots;
        readonly PlayerDecider[] _players;
        readonly IDurakDecider[] _current;
        readonly Func<int, int, PlayerDecider> _newPlayer;

        public TableDeciders(int seatCount, Func<int, IDurakDecider> newBot, Func<int, int, PlayerDecider> newPlayer)
        {
            if (newBot == null) throw new ArgumentNullException(nameof(newBot));
            _newPlayer = newPlayer ?? throw new ArgumentNullException(nameof(newPlayer));

            _bots    = new IDurakDecider[seatCount];
            _players = new PlayerDecider[seatCount];
            _current = new IDurakDecider[seatCount];

            for (var i = 0; i < seatCount; i++)
            {
                _bots[i] = newBot(i) ?? throw new InvalidOperationException(
                    $"Для места {i} не создан бот.");
                _current[i] = _bots[i];
            }
        }

        public IReadOnlyList<IDurakDecider> Current => _current;

        public PlayerDecider PlayerAt(int seat) => _players[seat];

        public void Sync(IReadOnlyList<int> clientAtSeat, Action<int, IDurakDecider> changed)
        {
            for (var i = 0; i < _current.Length; i++)
            {
                // clientAtSeat needs at least one entry per seat.
                var decider = Resolve(i, clientAtSeat[i]);
                // Reference comparison: the callback fires only when a seat switches to another
                // object, so repeating Sync with the same clients changes nothing.
                if (decider != _current[i])
                {
                    _current[i] = decider;
                    changed(i, decider);
                }
            }
        }

        IDurakDecider Resolve(int seat, int clientId)
        {
            if (clientId == NoPlayer)
            {
                // Dropping the player decider means a client who sits down again gets a fresh one.
                _players[seat] = null;
                return _bots[seat];
            }

            // A different client at the same seat gets a new decider rather than the previous
            // occupant's.
            if (_players[seat] == null || _players[seat].ClientId != clientId)
                _players[seat] = _newPlayer(seat, clientId);

            return _players[seat];
        }
    }
}
