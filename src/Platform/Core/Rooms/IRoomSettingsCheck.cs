namespace Platform.Core.Rooms
{
    /// <summary>
    /// Проверка настроек комнаты; problem — причина отказа.
    /// </summary>
    public interface IRoomSettingsCheck
    {
        /// <summary>
        /// On false, problem holds a reason that can be shown to the player.
        /// </summary>
        bool TryAccept(RoomSettings settings, out string problem);
    }
}
