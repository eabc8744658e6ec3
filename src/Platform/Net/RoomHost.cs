/*
 * The server's rooms: opens a room for a game of the catalog in a scene of its own, spawns the
 * game's table there after its session has begun, moves players' connections between the lobby
 * and the rooms, describes the rooms for the lobby list and closes a room when its session ends or
 * its last player leaves. Sits beside NetworkManager; RoomRegistry drives it.
 */
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Runtime.Rooms;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Platform.Net
{
    /// <summary>Комнаты сервера.</summary>
    [RequireComponent(typeof(NetworkManager))]
    public sealed class RoomHost : MonoBehaviour
    {
        /// <summary>
        /// With no catalog, every TryOpenRoom ends in UnknownGame.
        /// </summary>
        [Tooltip("Игры, для которых открываются комнаты.")]
        [SerializeField] private GameCatalog _catalog;

        /// <summary>
        /// This limit is checked after the settings are validated and before a code is drawn.
        /// </summary>
        [Tooltip("Сколько комнат сервер держит открытыми одновременно.")]
        [SerializeField] private int _maxRooms = 16;

        /// <summary>
        /// _roomOf is the reverse index of Room.Players: a connection is in at most one room.
        /// TryJoinRoom and Leave update both together.
        /// </summary>
        private readonly Dictionary<RoomCode, Room> _rooms = new Dictionary<RoomCode, Room>();
        private readonly Dictionary<NetworkConnection, Room> _roomOf = new Dictionary<NetworkConnection, Room>();
        /// <summary>
        /// Seeded from the system generator rather than a fixed seed.
        /// </summary>
        private readonly IRandomSource _random = SeededRandom.CreateUnpredictable();
        private NetworkManager _manager;

        public event Action RoomsChanged;
        public event Action<NetworkConnection, RoomCode> PlayerRoomChanged;

        /// <summary>
        /// Ended holds the very delegate subscribed to SessionEnded, so Close can unsubscribe that
        /// same instance.
        /// </summary>
        private sealed class Room
        {
            public RoomCode Code;
            public RoomSettings Settings;
            public Scene Scene;
            public GameObject Table;
            public IGameSession Session;
            public Action Ended;
            public readonly List<NetworkConnection> Players = new List<NetworkConnection>();
        }

        private void Awake()
        {
            _manager = GetComponent<NetworkManager>();
            _manager.ServerManager.OnRemoteConnectionState += OnRemoteConnectionState;
        }

        private void OnDestroy()
        {
            _manager.ServerManager.OnRemoteConnectionState -= OnRemoteConnectionState;
        }

        /// <summary>The scene of the lobby. Every client observes it from connecting on and keeps it
        /// while in a room, so the host has nothing to do with it.</summary>
        public void UseLobby(Scene lobby)
        {
        }

        public bool TryOpenRoom(RoomSettings settings, out RoomCode code, out RoomProblem problem)
        {
            code = default;
            if (_catalog == null || !_catalog.TryFind(settings.Game, out GameEntry entry))
            {
                problem = RoomProblem.UnknownGame;
                return false;
            }

            // The short-circuit means the table's IRoomSettingsCheck runs only after the seat and
            // bot ranges pass. Refused logs the reason and returns true, which makes the condition
            // hold. For example, with seats allowed from 2 to 6, SeatCount 4 and BotCount 5 give
            // BadSettings without asking the table.
            if (settings.SeatCount < entry.Seats.Min || settings.SeatCount > entry.Seats.Max
                || settings.BotCount < 0 || settings.BotCount > settings.SeatCount
                || (entry.TablePrefab.GetComponent<IRoomSettingsCheck>() is IRoomSettingsCheck check
                    && !check.TryAccept(settings, out string why) && Refused(why)))
            {
                problem = RoomProblem.BadSettings;
                return false;
            }

            if (_rooms.Count >= _maxRooms)
            {
                problem = RoomProblem.RoomsAreFull;
                return false;
            }

            // The code is redrawn until it is unused. There are 36^6 codes and at most _maxRooms
            // rooms, so a repeat is rare.
            do code = RoomCode.NewCode(_random);
            while (_rooms.ContainsKey(code));

            var room = new Room { Code = code, Settings = settings, Scene = SceneManager.CreateScene("Room " + code) };
            room.Table = Instantiate(entry.TablePrefab);
            room.Session = room.Table.GetComponent<IGameSession>();
            // The session begins before the table is spawned. A table without IGameSession has no
            // SessionEnded to follow, so its room closes only through Leave.
            room.Session?.BeginSession(settings);
            if (room.Session != null)
            {
                room.Ended = () => Close(room);
                room.Session.SessionEnded += room.Ended;
            }

            // The table is spawned with no owner into the room's own scene.
            _manager.ServerManager.Spawn(room.Table, null, room.Scene);
            _rooms.Add(code, room);
            problem = RoomProblem.None;
            // The event is raised after the room is added, so a Describe call from a listener
            // already lists it.
            RoomsChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// This always returns true so that it can sit inside the refusal condition above.
        /// </summary>
        private bool Refused(string why)
        {
            Debug.LogWarning("RoomHost: стол не принял настройки комнаты — " + why, this);
            return true;
        }

        /// <summary>A room is ready once its table is spawned; an unknown code is ready, so joining it
        /// ends in NoSuchRoom.</summary>
        public bool IsRoomReady(RoomCode code) => !_rooms.TryGetValue(code, out Room room) || room.Table != null;

        public bool TryJoinRoom(NetworkConnection connection, RoomCode code, out RoomProblem problem)
        {
            if (!_rooms.TryGetValue(code, out Room room))
            {
                problem = RoomProblem.NoSuchRoom;
                return false;
            }

            // When switching rooms, the old room is left with tell false, so no "no room" event
            // fires in between. The PlayerRoomChanged below reports the new code. If the old room
            // empties, Close raises RoomsChanged.
            if (_roomOf.TryGetValue(connection, out Room old) && old != room)
                Leave(connection, old, false);

            // Joining the room the connection is already in adds nothing, but both events still
            // fire.
            if (!room.Players.Contains(connection))
            {
                room.Players.Add(connection);
                _roomOf[connection] = room;
                // This makes the connection observe the room's scene, alongside the lobby it
                // keeps.
                _manager.SceneManager.AddConnectionToScene(connection, room.Scene);
            }

            problem = RoomProblem.None;
            PlayerRoomChanged?.Invoke(connection, code);
            RoomsChanged?.Invoke();
            return true;
        }

        public void LeaveRoom(NetworkConnection connection)
        {
            if (_roomOf.TryGetValue(connection, out Room room))
                Leave(connection, room, true);
        }

        public List<RoomInfo> Describe()
        {
            var rooms = new List<RoomInfo>();
            foreach (Room room in _rooms.Values)
            {
                // Code is given in its dashed display form, and Options in its key=value form.
                rooms.Add(new RoomInfo
                {
                    Code = room.Code.ToString(),
                    Game = room.Settings.Game.ToString(),
                    SeatCount = room.Settings.SeatCount,
                    PlayerCount = room.Players.Count,
                    Options = room.Settings.Options.ToString(),
                });
            }

            return rooms;
        }

        private void Leave(NetworkConnection connection, Room room, bool tell)
        {
            room.Players.Remove(connection);
            _roomOf.Remove(connection);
            // A connection that has stopped is not removed from the scene; this is the disconnect
            // path that comes through OnRemoteConnectionState.
            if (connection.IsActive)
                _manager.SceneManager.RemoveConnectionsFromScene(new[] { connection }, room.Scene);
            if (tell)
                PlayerRoomChanged?.Invoke(connection, default);
            // Close raises RoomsChanged itself, so the else branch avoids raising it twice.
            if (room.Players.Count == 0)
                Close(room);
            else if (tell)
                RoomsChanged?.Invoke();
        }

        private void Close(Room room)
        {
            // Removing the room first makes Close run once per room. Leave, called below for the
            // last player, calls Close again, and that second call returns here.
            if (!_rooms.Remove(room.Code))
                return;

            if (room.Session != null)
                room.Session.SessionEnded -= room.Ended;
            // The list is copied because Leave removes each player from room.Players during the
            // loop.
            foreach (NetworkConnection player in room.Players.ToArray())
                Leave(player, room, true);
            // Despawning an instantiated table also destroys it.
            if (room.Table != null)
                _manager.ServerManager.Despawn(room.Table);

            // The scene is unloaded after its players were moved out and its table despawned.
            SceneManager.UnloadSceneAsync(room.Scene);
            RoomsChanged?.Invoke();
        }

        private void OnRemoteConnectionState(NetworkConnection connection, RemoteConnectionStateArgs args)
        {
            // A disconnect leaves the room with tell true, so PlayerRoomChanged fires with the
            // default code even for the departed connection.
            if (args.ConnectionState == RemoteConnectionState.Stopped)
                LeaveRoom(connection);
        }
    }
}
