namespace Platform.Core.Rooms
{
    /// <summary>Почему с комнатой не вышло.</summary>
    public enum RoomProblem
    {
        /// <summary>
        /// None is the value after ForgetProblem or when a request succeeded.
        /// </summary>
        None,
        BadCode,
        NoSuchRoom,
        RoomNotReady,
        RoomsAreFull,
        UnknownGame,
        BadSettings,
        /// <summary>
        /// No reply from the lobby, as opposed to a reply that refuses.
        /// </summary>
        NoAnswer,
    }

    /// <summary>Состояние лобби на стороне клиента.</summary>
    public enum LobbyState
    {
        Idle,
        /// <summary>
        /// A request is pending and its answer has not arrived yet.
        /// </summary>
        Waiting,
        InRoom,
    }

    /// <summary>Краткие сведения о комнате для списка: без игрового содержимого.</summary>
    public struct RoomInfo
    {
        public string Code;
        public string Game;
        public int SeatCount;
        /// <summary>
        /// Compare against SeatCount to tell whether the room is full.
        /// </summary>
        public int PlayerCount;
        public bool HasPassword;

        /// <summary>Настройки в формате игры; смысл понимает игра.</summary>
        public string Options;
    }
}
