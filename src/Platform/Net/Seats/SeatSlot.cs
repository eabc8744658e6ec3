using Platform.Core.Seats;

namespace Platform.Net.Seats
{
    /// <summary>
    /// Одно пронумерованное место комнаты, как его видит сетевая сторона:
    /// занятость, клиентский id владельца и его имя.
    /// </summary>
    public struct SeatSlot
    {
        public SeatOccupancy Occupancy;
        public int OwnerClientId;
        public string OwnerName;

        public SeatSlot(SeatOccupancy occupancy, int ownerClientId, string ownerName)
        {
            Occupancy = occupancy;
            OwnerClientId = ownerClientId;
            OwnerName = ownerName;
        }

        /// <summary>
        /// A seat counts as available in any state but Player.
        /// </summary>
        public bool IsAvailable => Occupancy != SeatOccupancy.Player;
    }
}
