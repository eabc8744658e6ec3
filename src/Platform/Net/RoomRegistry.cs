/*
 * Keeps the list of rooms and each client's lobby state in step between the FishNet server and its
 * clients. A client command first passes the local LobbyFlow gate, then goes to the server as a
 * ServerRpc. The server parses the arguments again, acts through RoomHost, and answers only the
 * caller through ReceiveCurrentRoom or ReceiveRefusal; both update the flow and raise
 * RoomsChanged. On every RoomHost change the server rebuilds the synced room list, and clients
 * raise RoomsChanged when they receive it. OnStartServer must find a RoomHost first; until it
 * does, every server request is dropped.
 */
using System;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Platform.Core.Rooms;
using UnityEngine;

namespace Platform.Net
{
    /// <summary>
    /// Комнаты — общее состояние сервера и клиентов.
    /// 
    /// Клиент не управляет комнатами. Он всего лишь рассказывает серверу о своём желании
    /// (создать, войти, выйти) и показывает то, что прислал сервер. Сервер проверяет и
    /// только потом решает.
    /// </summary>
    public sealed class RoomRegistry : NetworkBehaviour, IRoomBrowser
    {
        /// <summary>
        /// Only PublishRooms fills this, on the server. Clients read it through RoomCount and
        /// GetRoom.
        /// </summary>
        public readonly SyncList<RoomInfo> _rooms = new SyncList<RoomInfo>();

        /// <summary>
        /// Client-side lobby state. When Ask returns false, a command is dropped without any
        /// message to the server.
        /// </summary>
        readonly LobbyFlow _flow = new LobbyFlow();
        /// <summary>
        /// Set only on the server in OnStartServer and cleared in OnStopServer. Each server RPC
        /// returns early while it is null.
        /// </summary>
        RoomHost _host;

        public event Action RoomsChanged;

        // ----- видимое состояние (IRoomBrowser) -----

        public RoomCode CurrentRoom => _flow.Room;
        public LobbyState State => _flow.State;
        public RoomProblem LastProblem => _flow.Problem;
        public bool IsAvailable => IsClientInitialized;
        public int RoomCount => _rooms.Count;
        /// <summary>
        /// The index must be below RoomCount.
        /// </summary>
        public RoomInfo GetRoom(int index) => _rooms[index];

        // ----- команды -----

        /// <param name="options">
        /// Правила комнаты — то, ЧЕМ отличаются комнаты одной игры. Обязательное — не бывает комнаты без правил.
        /// У игры, у которой нет правил, — <see cref="GameOptions.Empty"/>.
        /// </param>
        public void AskToCreateRoom(string game, int seatCount, int botCount, GameOptions options)
        {
            // This check runs before Ask, so a null options throws without touching the flow
            // state.
            if (options == null) throw new ArgumentNullException("options", "Без правил — GameOptions.Empty.");
            if (!_flow.Ask()) return;
            // Options travel as text, and the server reads them back with GameOptions.TryParse in
            // TryReadSettings.
            RequestCreateRoom(game, seatCount, botCount, options.ToString());
        }

        public void AskToJoinRoom(string codeOrLink)
        {
            // The code is parsed locally first, so an unreadable code is refused without a round
            // trip and the flow records BadCode.
            if (!InviteLink.TryReadCodeOrLink(codeOrLink, out var code))
            {
                // Код не разобрать — смысла идти на сервер нет.
                _flow.Refuse(RoomProblem.BadCode);
                return;
            }
            if (!_flow.Ask()) return;
            // The server parses this string again with RoomCode.TryParse.
            RequestJoinRoom(code.ToString());
        }

        public void ForgetProblem() => _flow.Forget();

        public void AskToLeaveRoom()
        {
            if (!_flow.Ask()) return;
            RequestLeaveRoom();
        }

        /// <summary>
        /// Unscaled time keeps the flow ticking even when Time.timeScale is 0.
        /// </summary>
        void Update() => _flow.Tick(Time.unscaledDeltaTime);

        // =====================================================================
        // Сервер. Управляет, проверяет, рассказывает. Решение — только его.
        // =====================================================================

        public override void OnStartServer()
        {
            base.OnStartServer();

            // RoomHost must sit on the same GameObject as the NetworkManager.
            _host = InstanceFinder.NetworkManager.GetComponent<RoomHost>();
            if (_host == null)
            {
                Debug.LogError("RoomRegistry: рядом с NetworkManager нет RoomHost, комнатами управлять нечем.", this);
                return;
            }

            // The lobby is the scene this registry lives in.
            _host.UseLobby(gameObject.scene);
            // Both handlers are removed again in OnStopServer.
            _host.RoomsChanged += PublishRooms;
            _host.PlayerRoomChanged += TellPlayerWhereTheyAre;

            // The first publish fills the list before RoomHost reports any change.
            PublishRooms();
        }

        public override void OnStopServer()
        {
            if (_host != null)
            {
                _host.RoomsChanged -= PublishRooms;
                _host.PlayerRoomChanged -= TellPlayerWhereTheyAre;
                // With _host cleared, server RPCs arriving after stop return early.
                _host = null;
            }
            base.OnStopServer();
        }

        /// <summary>
        /// Читает правила комнаты. Негодная игра или опечатка в правилах дают отказ
        /// (<see cref="RoomProblem.UnknownGame"/>, <see cref="RoomProblem.BadSettings"/>).
        /// </summary>
        private bool TryReadSettings(string game, int seatCount, int botCount, string options, int clientId, out RoomSettings settings, out RoomProblem problem)
        {
            settings = null;

            // seatCount and botCount are not checked here; they reach TryOpenRoom exactly as sent.
            if (!GameId.IsValid(game))
            {
                Debug.LogWarning($"RoomRegistry: игрок {clientId} прислал негодный идентификатор игры «{game}».", this);

                problem = RoomProblem.UnknownGame;
                return false;
            }

            if (!GameOptions.TryParse(options, out var parsed, out var why))
            {
                Debug.LogWarning($"RoomRegistry: игрок {clientId} прислал негодные правила — {why}", this);

                problem = RoomProblem.BadSettings;
                return false;
            }

            settings = new RoomSettings { Game = new GameId(game), SeatCount = seatCount, BotCount = botCount, Options = parsed };
            problem = RoomProblem.None;
            return true;
        }

        [ServerRpc(RequireOwnership = false)]
        public void RequestCreateRoom(string game, int seatCount, int botCount, string options, NetworkConnection caller = null)
        {
            // A caller who has dropped gets no room; Wait checks again before seating one who
            // drops while the room gets ready.
            if (_host == null || caller == null || !caller.IsActive) return;

            // If settings fail, the short-circuit skips TryOpenRoom and the refusal carries the
            // settings problem. Otherwise it carries whatever TryOpenRoom reports.
            if (!TryReadSettings(game, seatCount, botCount, options, caller.ClientId, out var settings, out var problem)
                || !_host.TryOpenRoom(settings, out var code, out problem))
            {
                ReceiveRefusal(caller, problem);
                return;
            }

            // Создатель входит в свою комнату сразу — без второго шага.
            JoinWhenReady(caller, code);
        }

        /// <summary>
        /// Сажает игрока в комнату, как только она готова: сразу или при ближайшем RoomsChanged.
        /// </summary>
        void JoinWhenReady(NetworkConnection caller, RoomCode code)
        {
            // A room that is already ready is joined at once, and any refusal goes to the caller.
            if (_host.IsRoomReady(code))
            {
                if (!_host.TryJoinRoom(caller, code, out var problem)) ReceiveRefusal(caller, problem);
                return;
            }

            // Подписка и отписка в одном месте: лямбда сама отписывается,
            // когда комната готова или игрок ушёл.
            void Wait()
            {
                // This runs on every RoomsChanged. It stays subscribed while the caller is active
                // and the room is not ready, and it seats the caller only if they are still
                // active.
                if (caller.IsActive && !_host.IsRoomReady(code)) return;
                _host.RoomsChanged -= Wait;
                if (caller.IsActive && !_host.TryJoinRoom(caller, code, out var problem)) ReceiveRefusal(caller, problem);
            }
            // Removing the handler inside Wait works because delegates made from the same local
            // function over the same closure compare equal.
            _host.RoomsChanged += Wait;
        }

        void TellPlayerWhereTheyAre(NetworkConnection connection, RoomCode code)
        {
            if (connection == null || !connection.IsActive) return;
            // A code whose Exists is false is sent as an empty string.
            ReceiveCurrentRoom(connection, code.Exists ? code.ToPlainString() : string.Empty);
        }

        [TargetRpc]
        void ReceiveCurrentRoom(NetworkConnection connection, string code)
        {
            // If the text does not parse, the client falls back to the default code.
            _flow.EnterRoom(RoomCode.TryParse(code, out var parsed) ? parsed : default);
            RoomsChanged?.Invoke();
        }

        [TargetRpc]
        void ReceiveRefusal(NetworkConnection connection, RoomProblem problem)
        {
            _flow.Refuse(problem);
            RoomsChanged?.Invoke();
        }

        [ServerRpc(RequireOwnership = false)]
        public void RequestJoinRoom(string code, NetworkConnection caller = null)
        {
            if (_host == null || caller == null) return;

            // The code is parsed again here because RPC arguments come straight from the client.
            if (!RoomCode.TryParse(code, out var roomCode))
            {
                Debug.LogWarning($"RoomRegistry: игрок {caller.ClientId} прислал негодный код «{code}».", this);
                ReceiveRefusal(caller, RoomProblem.BadCode);
                return;
            }

            // Joining an existing room that is not yet ready also waits for the next RoomsChanged.
            JoinWhenReady(caller, roomCode);
        }

        [ServerRpc(RequireOwnership = false)]
        public void RequestLeaveRoom(NetworkConnection caller = null)
        {
            if (_host == null || caller == null || !caller.IsActive) return;
            _host.LeaveRoom(caller);
            // Sending the default code tells the caller they are in no room.
            TellPlayerWhereTheyAre(caller, default);
        }

        void PublishRooms()
        {
            // The list is rebuilt wholesale from Describe rather than patched.
            _rooms.Clear();
            foreach (var info in _host.Describe()) _rooms.Add(info);
            // Server-side listeners hear about the change here, because OnRoomsSynchronized
            // ignores server-side callbacks.
            RoomsChanged?.Invoke();
        }

        // =====================================================================
        // Клиент. Только показывает.
        // =====================================================================

        public override void OnStartClient()
        {
            base.OnStartClient();
            _rooms.OnChange += OnRoomsSynchronized;
            // Raised once here so listeners read the list that has already synced.
            RoomsChanged?.Invoke();
        }

        public override void OnStopClient()
        {
            _rooms.OnChange -= OnRoomsSynchronized;
            base.OnStopClient();
        }

        void OnRoomsSynchronized(SyncListOperation operation, int index, RoomInfo oldItem, RoomInfo newItem, bool asServer)
        {
            // On a host, the server path has already raised RoomsChanged in PublishRooms, so
            // server-side callbacks are skipped.
            if (asServer) return;
            RoomsChanged?.Invoke();
        }
    }
}
