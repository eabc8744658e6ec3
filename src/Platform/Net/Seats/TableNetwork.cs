/*
 * Keeps the table's seating on the server in a SeatRegistry and mirrors it into the synced list
 * _slots, which clients read and react to through SeatsChanged. The registry exists only between
 * OnStartServer and OnStopServer, so Configure has effect only before the server starts. Sit and
 * stand requests arrive as server RPCs: each checks the caller, changes the registry, then
 * republishes the seats it touched. When a remote client's connection stops or it despawns this
 * object, its seat is handed to a bot and republished.
 */
using System;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using Platform.Core.Identity;
using Platform.Core.Seats;
using UnityEngine;

namespace Platform.Net.Seats
{
    /// <summary>
    /// Network truth of the table. The server holds who sits at each seat and tells everybody.
    /// Asking for a seat is a server RPC: the caller's connection is supplied by the network, so
    /// no client can ask on behalf of another.
    /// </summary>
    public sealed class TableNetwork : NetworkBehaviour, ITableSeating, ILocalSeat, ISeatRequests
    {
        public event Action SeatsChanged;

        /// <summary>
        /// Written only on the server, by PublishSeat and PublishAllSeats; entry i mirrors registry
        /// seat i.
        /// </summary>
        public readonly SyncList<SeatSlot> _slots = new SyncList<SeatSlot>();

        [SerializeField, Min(1)]
        int _seatCount = 5;

        [SerializeField]
        bool _fillEmptySeatsWithBots = true;

        [Tooltip("Сколько мест занимают боты. Задаётся комнатой; значение отсюда - для сцены без платформы.")]
        [SerializeField, Min(0)]
        int _botCount = 5;

        /// <summary>
        /// Non-null only while the server runs, and doubles as the "table is up" flag checked by
        /// Configure, IsCallerValid and ReplaceWithBot.
        /// </summary>
        SeatRegistry _registry;
        IPlayerDirectory _directory;

        /// <summary>
        /// An out-of-range index yields Empty here, while GetSlot throws.
        /// </summary>
        public SeatOccupancy GetOccupancy(int seatIndex) =>
            IsIndexValid(seatIndex) ? _slots[seatIndex].Occupancy : SeatOccupancy.Empty;

        public string GetOccupantName(int seatIndex) =>
            IsIndexValid(seatIndex) ? _slots[seatIndex].OwnerName : string.Empty;

        public int SeatCount => _slots.Count;

        /// <summary>Seat of the local client, read from the synced state; -1 when not seated.</summary>
        public int LocalSeatIndex => FindSeatOfClient(LocalClientId);

        /// <summary>
        /// Returns the first seat a player with this id holds; bot seats never match because
        /// occupancy is checked before the owner id.
        /// </summary>
        public int FindSeatOfClient(int clientId)
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                if (_slots[i].Occupancy == SeatOccupancy.Player && _slots[i].OwnerClientId == clientId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// -1 whenever there is no client manager or no client connection.
        /// </summary>
        static int LocalClientId => InstanceFinder.ClientManager != null && InstanceFinder.ClientManager.Connection != null
            ? InstanceFinder.ClientManager.Connection.ClientId
            : -1;

        bool IsIndexValid(int seatIndex) => seatIndex >= 0 && seatIndex < _slots.Count;

        /// <summary>
        /// Sets the seat and bot counts before the server brings the table up. Once the table is up,
        /// the call is refused.
        /// </summary>
        public void Configure(int seatCount, int botCount)
        {
            if (_registry != null)
            {
                Debug.LogError("TableNetwork: стол уже поднят, менять число мест поздно.", this);
                return;
            }

            // A bot count of zero turns filling off entirely: Configure(6, 0) gives six seats and
            // no bots.
            _seatCount = seatCount;
            _botCount = botCount;
            _fillEmptySeatsWithBots = botCount > 0;
        }

        public SeatSlot GetSlot(int seatIndex)
        {
            if (!IsIndexValid(seatIndex))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(seatIndex), seatIndex, $"За столом мест {_slots.Count}.");
            }

            return _slots[seatIndex];
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            _directory = InstanceFinder.NetworkManager.GetComponent<IPlayerDirectory>();
            if (_directory == null)
            {
                Debug.LogWarning(
                    "TableNetwork: рядом с NetworkManager нет справочника игроков, места останутся безымянными.",
                    this);
            }

            // Uses _seatCount from the inspector or from an earlier Configure call.
            _registry = new SeatRegistry(_seatCount);
            if (_fillEmptySeatsWithBots)
            {
                _registry.FillEmptySeatsWithBots(_botCount);
            }

            PublishAllSeats();
            ServerManager.OnRemoteConnectionState += OnRemoteConnectionStateChanged;
        }

        public override void OnDespawnServer(NetworkConnection connection)
        {
            ReplaceWithBot(connection);
            base.OnDespawnServer(connection);
        }

        public override void OnStopServer()
        {
            ServerManager.OnRemoteConnectionState -= OnRemoteConnectionStateChanged;
            // Clearing the registry makes later RPCs no-ops and lets Configure be called again.
            _registry = null;
            base.OnStopServer();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            _slots.OnChange += OnSlotsChanged;
            // Raised once at start so listeners read whatever the list holds before any further
            // change arrives.
            SeatsChanged?.Invoke();
        }

        public override void OnStopClient()
        {
            _slots.OnChange -= OnSlotsChanged;
            base.OnStopClient();
        }

        /// <summary>
        /// Without the ownership requirement any client may call; caller is filled in with the
        /// sender's connection, not chosen by the client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void RequestSitDown(int seatIndex, NetworkConnection caller = null)
        {
            if (!IsCallerValid(caller))
            {
                return;
            }

            // When the registry refuses, nothing is published.
            if (!_registry.TrySitDown(seatIndex, caller.ClientId))
            {
                return;
            }

            // Only the changed seat is rewritten.
            PublishSeat(seatIndex);
        }

        [ServerRpc(RequireOwnership = false)]
        public void RequestStandUp(NetworkConnection caller = null)
        {
            if (!IsCallerValid(caller))
            {
                return;
            }

            if (!_registry.TryStandUp(caller.ClientId, out _))
            {
                return;
            }

            // Refilling may put bots in several seats, so every seat is republished instead of
            // one.
            if (_fillEmptySeatsWithBots)
            {
                _registry.FillEmptySeatsWithBots(_botCount);
            }

            PublishAllSeats();
        }

        /// <summary>
        /// The interface calls pass no connection; the RPC supplies the caller on the server.
        /// </summary>
        void ISeatRequests.RequestSitDown(int seatIndex) => RequestSitDown(seatIndex);
        void ISeatRequests.RequestStandUp() => RequestStandUp();

        bool IsCallerValid(NetworkConnection caller) =>
            _registry != null && caller != null && caller.IsActive;

        /// <summary>
        /// When a client's connection stops, his seat is handed to a bot.
        /// </summary>
        void OnRemoteConnectionStateChanged(NetworkConnection connection, RemoteConnectionStateArgs args)
        {
            // Only a fully stopped connection frees its seat.
            if (args.ConnectionState != RemoteConnectionState.Stopped)
            {
                return;
            }

            ReplaceWithBot(connection);
        }

        void ReplaceWithBot(NetworkConnection connection)
        {
            if (_registry == null || connection == null)
            {
                return;
            }

            int seatIndex = _registry.ReplacePlayerWithBot(connection.ClientId);
            // A negative index means the client held no seat, so there is nothing to publish.
            if (seatIndex >= 0)
            {
                PublishSeat(seatIndex);
            }
        }

        void PublishAllSeats()
        {
            // Growing with default entries and trimming extras keeps list indices aligned with
            // registry seats before PublishSeat writes by index.
            while (_slots.Count < _registry.SeatCount)
            {
                _slots.Add(default);
            }

            while (_slots.Count > _registry.SeatCount)
            {
                _slots.RemoveAt(_slots.Count - 1);
            }

            for (int i = 0; i < _registry.SeatCount; i++)
            {
                PublishSeat(i);
            }

            // PublishSeat raises the event too, so a five-seat table fires it six times here.
            SeatsChanged?.Invoke();
        }

        void PublishSeat(int seatIndex)
        {
            // The owner id is stored as is and also used to look up the name.
            int clientId = _registry.GetOwner(seatIndex);
            _slots[seatIndex] = new SeatSlot(_registry.GetOccupancy(seatIndex), clientId, NameOf(clientId));
            SeatsChanged?.Invoke();
        }

        string NameOf(int clientId)
        {
            // The name is empty for a negative id, a missing directory or an unknown nickname.
            return clientId >= 0 && _directory != null && _directory.TryGetNickname(clientId, out string nickname)
                ? nickname
                : string.Empty;
        }

        void OnSlotsChanged(
            SyncListOperation operation, int index, SeatSlot oldItem, SeatSlot newItem, bool asServer)
        {
            // Server-side changes already raised SeatsChanged in PublishSeat, so only client-side
            // changes raise it here.
            if (asServer)
            {
                return;
            }

            SeatsChanged?.Invoke();
        }
    }
}
