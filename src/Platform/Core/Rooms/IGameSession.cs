using System;

namespace Platform.Core.Rooms
{
    /// <summary>
    /// Граница между жизнью комнаты и раундом.
    /// </summary>
    public interface IGameSession
    {
        /// <summary>
        /// Stays true until SessionEnded fires.
        /// </summary>
        bool IsSessionRunning { get; }

        /// <summary>
        /// Settings are expected to have passed IRoomSettingsCheck before the session starts.
        /// </summary>
        void BeginSession(RoomSettings settings);

        /// <summary>
        /// Сессия закончилась.
        /// </summary>
        event Action SessionEnded;
    }
}
