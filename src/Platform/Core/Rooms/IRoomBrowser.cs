/*
 * Lobby view for the client: a room list read by index with a change event, the current room and
 * lobby state, the last problem with a way to forget it, and requests to create, join or leave a
 * room.
 */
using System;

namespace Platform.Core.Rooms
{
    /// <summary>Вид на лобби: список комнат, вход и выход.</summary>
    public interface IRoomBrowser
    {
        bool IsAvailable { get; }
        int RoomCount { get; }

        event Action RoomsChanged;

        RoomCode CurrentRoom { get; }
        LobbyState State { get; }

        RoomProblem LastProblem { get; }
        void ForgetProblem();

        RoomInfo GetRoom(int index);

        /// <summary>Попросить создать комнату.</summary>
        void AskToCreateRoom(string game, int seatCount, int botCount, GameOptions options);

        void AskToJoinRoom(string codeOrLink);
        void AskToLeaveRoom();
    }
}
