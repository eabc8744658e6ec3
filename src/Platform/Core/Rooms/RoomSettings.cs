/*
 * What a room is opened with: the game, its seats, how many of them bots take, and the rules.
 */
namespace Platform.Core.Rooms
{
    /// <summary>Настройки комнаты.</summary>
    public sealed class RoomSettings
    {
        public GameId Game { get; set; }
        public int SeatCount { get; set; }
        public int BotCount { get; set; }
        public GameOptions Options { get; set; } = GameOptions.Empty;
    }
}
