/*
 * The server's record of who sits where: each seat is empty, a player's (by client id) or a bot's.
 * A player may take an empty seat or a bot's; a leaving player's seat goes to a bot.
 */
namespace Platform.Core.Seats
{
    /// <summary>Кто где сидит — запись сервера.</summary>
    public sealed class SeatRegistry
    {
        private readonly SeatOccupancy[] _occupancy;
        /// <summary>Client id of a player's seat, -1 for an empty or bot seat.</summary>
        private readonly int[] _owners;

        public SeatRegistry(int seatCount)
        {
            _occupancy = new SeatOccupancy[seatCount];
            _owners = new int[seatCount];
            for (int i = 0; i < seatCount; i++)
            {
                _owners[i] = -1;
            }
        }

        public int SeatCount => _occupancy.Length;

        public SeatOccupancy GetOccupancy(int seatIndex) => _occupancy[seatIndex];

        /// <summary>-1 unless a player sits there.</summary>
        public int GetOwner(int seatIndex) => _owners[seatIndex];

        /// <summary>Fills empty seats in order until botCount seats hold bots.</summary>
        public void FillEmptySeatsWithBots(int botCount)
        {
            int bots = 0;
            foreach (SeatOccupancy occupancy in _occupancy)
            {
                if (occupancy == SeatOccupancy.Bot)
                {
                    bots++;
                }
            }

            for (int i = 0; i < _occupancy.Length && bots < botCount; i++)
            {
                if (_occupancy[i] == SeatOccupancy.Empty)
                {
                    _occupancy[i] = SeatOccupancy.Bot;
                    bots++;
                }
            }
        }

        /// <summary>A valid seat, empty or a bot's, and the client seated nowhere else.</summary>
        public bool TrySitDown(int seatIndex, int clientId)
        {
            if (seatIndex < 0 || seatIndex >= _occupancy.Length
                || _occupancy[seatIndex] == SeatOccupancy.Player || FindSeat(clientId) >= 0)
            {
                return false;
            }

            _occupancy[seatIndex] = SeatOccupancy.Player;
            _owners[seatIndex] = clientId;
            return true;
        }

        public bool TryStandUp(int clientId, out int seatIndex)
        {
            seatIndex = FindSeat(clientId);
            if (seatIndex < 0)
            {
                return false;
            }

            _occupancy[seatIndex] = SeatOccupancy.Empty;
            _owners[seatIndex] = -1;
            return true;
        }

        /// <summary>The client's seat, now a bot's, or -1 when he sat nowhere.</summary>
        public int ReplacePlayerWithBot(int clientId)
        {
            int seatIndex = FindSeat(clientId);
            if (seatIndex >= 0)
            {
                _occupancy[seatIndex] = SeatOccupancy.Bot;
                _owners[seatIndex] = -1;
            }

            return seatIndex;
        }

        private int FindSeat(int clientId)
        {
            for (int i = 0; i < _owners.Length; i++)
            {
                if (_occupancy[i] == SeatOccupancy.Player && _owners[i] == clientId)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
