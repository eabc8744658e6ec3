/*
 * Carries one seat's state across the network as a plain value: its occupancy, the owning client's
 * id and that client's name, all set together by the constructor.
 */
using FishNet.Serializing;
using Platform.Core.Seats;

namespace Platform.Net.Seats
{
    /// <summary>
    /// One seat as it crosses the network.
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
    }
}
