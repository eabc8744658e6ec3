namespace Platform.Core.Seats
{
    /// <summary>
    /// Запросы за столом: сесть и встать.
    /// </summary>
    public interface ISeatRequests
    {
        /// <summary>
        /// Попросить сесть на место.
        /// </summary>
        void RequestSitDown(int seatIndex);

        /// <summary>Попросить встать с места.</summary>
        void RequestStandUp();
    }
}
