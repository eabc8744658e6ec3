/*
 * The client's side of the lobby: which room it is in, whether a request waits for the server's
 * answer, and the last problem. One request at a time; one that gets no answer in time ends in
 * NoAnswer.
 */
namespace Platform.Core.Rooms
{
    /// <summary>Состояние просьб клиента к лобби.</summary>
    public sealed class LobbyFlow
    {
        /// <summary>Seconds a request waits for the server before it ends in NoAnswer.</summary>
        private const float AnswerTimeout = 10f;

        private float _waited;

        public RoomCode Room { get; private set; }
        public LobbyState State { get; private set; }
        public RoomProblem Problem { get; private set; }

        /// <summary>
        /// Starts a request; false while one is waiting, and then nothing is sent. Problem is
        /// kept.
        /// </summary>
        public bool Ask()
        {
            if (State == LobbyState.Waiting)
            {
                return false;
            }

            State = LobbyState.Waiting;
            _waited = 0f;
            return true;
        }

        /// <summary>Ends the request with a problem; the player stays where he was.</summary>
        public void Refuse(RoomProblem problem)
        {
            Problem = problem;
            State = Room.Exists ? LobbyState.InRoom : LobbyState.Idle;
        }

        public void Forget() => Problem = RoomProblem.None;

        public void Tick(float deltaTime)
        {
            if (State != LobbyState.Waiting)
            {
                return;
            }

            _waited += deltaTime;
            if (_waited >= AnswerTimeout)
            {
                Refuse(RoomProblem.NoAnswer);
            }
        }

        /// <summary>The server says where the player is; default means in no room.</summary>
        public void EnterRoom(RoomCode room)
        {
            Room = room;
            State = room.Exists ? LobbyState.InRoom : LobbyState.Idle;
            Problem = RoomProblem.None;
        }
    }
}
