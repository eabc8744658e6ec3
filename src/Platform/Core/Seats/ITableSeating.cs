using System;

namespace Platform.Core.Seats
{
    /// <summary>Кем занято место.</summary>
    public enum SeatOccupancy
    {
        Empty,
        Player,
        Bot,
    }

    /// <summary>
    /// Кто где сидит за столом.
    /// </summary>
    public interface ITableSeating
    {
        int SeatCount { get; }
        event Action SeatsChanged;

        /// <summary>
        /// A seat index outside 0 to SeatCount minus one is not a valid seat.
        /// </summary>
        SeatOccupancy GetOccupancy(int seatIndex);

        /// <summary>Ник занявшего место.</summary>
        string GetOccupantName(int seatIndex);
    }
}
