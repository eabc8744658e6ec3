namespace Platform.Core.Seats
{
    /// <summary>Моё место за столом.</summary>
    public interface ILocalSeat
    {
        /// <summary>
        /// Must be read together with ITableSeating, which holds the same seat indices.
        /// </summary>
        int LocalSeatIndex { get; }
    }
}
