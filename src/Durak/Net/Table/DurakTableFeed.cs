/*
 * Bridges a server-side game session to every connection watching the table. After Attach binds a
 * session, each game start and event goes to every observer, filtered to that observer's seat. A
 * connection that spawns or changes seat gets the full history replayed. Seated clients get their
 * allowed moves only when those moves change, and each client rebuilds a DurakClientState and
 * raises ClientStateChanged. Emotes go from SendEmote to RequestEmote, which checks the per-seat
 * limit, and then to ShowEmote on everyone. Pointing goes from ReportPointing to RequestPointing,
 * which stores it per seat, and SyncPointing polls those values and broadcasts the changes. The
 * emote limiter and the pointing and options arrays exist only after Attach.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Durak.Core.Client;
using Durak.Core.Game;
using FishNet.Connection;
using FishNet.Object;
using Platform.Cards;
using Platform.Net.Seats;
using UnityEngine;

namespace Durak.Net.Table
{
    /// <summary>
    /// Сетевая лента стола: партия, ходы, эмоуты и указка для сидящих и
    /// наблюдающих. Лимит эмоутов ведет сервер по каждому месту: после
    /// эмоута перерыв 2 с (<see cref="EmoteLimiter"/>).
    /// </summary>
    [RequireComponent(typeof(TableNetwork))]
    public sealed class DurakTableFeed : NetworkBehaviour, IDurakEmotes, IDurakPointing, IDurakTableSource, IDurakMoves
    {
        /// <summary>
        /// Passed to the limiter as a double and exposed through CooldownSeconds, so a client can
        /// show the same gap the server enforces.
        /// </summary>
        private const float EmoteCooldown = 2f;

        private TableNetwork _seats;
        /// <summary>
        /// Null until Attach, and RequestEmote drops every emote while it is null.
        /// </summary>
        private EmoteLimiter _emoteLimiter;

        public event Action<int, DurakEmote> EmoteShown;

        public float CooldownSeconds => EmoteCooldown;

        /// <summary>
        /// Свой игрок → сервер. Слишком частый эмоут сервер
        /// <b>тихо не показывает</b> (<see cref="EmoteLimiter"/>).
        /// </summary>
        public void SendEmote(DurakEmote emote)
        {
            // No local cooldown check is made here, and an emote refused by the server gets no
            // reply.
            RequestEmote(emote);
        }

        private void StartEmotes()
        {
            // Sized by the player count given to Attach, so Attach must set _playerCount before
            // this runs.
            _emoteLimiter = new EmoteLimiter(_playerCount, EmoteCooldown);
        }

        [ServerRpc(RequireOwnership = false)]
        private void RequestEmote(DurakEmote emote, NetworkConnection caller = null)
        {
            // FishNet fills caller on the server for RPCs with RequireOwnership = false, and
            // inactive or missing callers are ignored.
            if (_emoteLimiter == null || caller == null || !caller.IsActive)
            {
                return;
            }

            if (!DurakEmotes.IsReal(emote))
            {
                return;
            }

            // Unscaled time is used so that slowed or paused game time does not stretch the 2 s
            // gap.
            int seat = _seats.FindSeatOfClient(caller.ClientId);
            if (_emoteLimiter.TryUse(seat, Time.unscaledTimeAsDouble))
            {
                // An ObserversRpc runs on every observing client, including the one that sent the
                // emote.
                ShowEmote(seat, emote);
            }
        }

        /// <summary>Показать эмоут всем наблюдающим.</summary>
        [ObserversRpc]
        private void ShowEmote(int seat, DurakEmote emote)
        {
            EmoteShown?.Invoke(seat, emote);
        }

        // --- указка: с клиента не чаще раза в 0,1 с, сервер рассылает
        // перемены всем. Значение от -1 до 1000, -1 — указки нет ---------

        private const float PointingInterval = 0.1f;

        /// <summary>
        /// Sized by MaxSeats instead of the player count, so a client can store values for up to
        /// eight seats without knowing the count, and every slot starts at -1.
        /// </summary>
        private readonly short[] _shownPointing = NewPointing(MaxSeats);
        /// <summary>
        /// Server side: the last value each seat reported; _pointingClient records which client id
        /// reported it.
        /// </summary>
        private short[] _playerPointing;
        private int[] _pointingClient;
        /// <summary>
        /// Server side: the last value broadcast for each seat, so SyncPointing sends only changes.
        /// </summary>
        private short[] _sentPointing;
        /// <summary>
        /// Client side: the last value sent to the server, while _wantedPointing holds the latest
        /// one asked for.
        /// </summary>
        private short _reportedPointing = CardPointing.None;
        private short _wantedPointing = CardPointing.None;
        private double _nextPointingSync;
        private double _nextPointingReport;

        /// <summary>
        /// Свой игрок: сообщить серверу указку, не чаще раза в
        /// <see cref="PointingInterval"/> и только при перемене.
        /// </summary>
        public void ReportPointing(short pointing)
        {
            _wantedPointing = pointing;
            double now = Time.unscaledTimeAsDouble;
            // Example: a report of 5 at t = 0.00 is sent, and a report of 7 at t = 0.05 is skipped
            // because the next report is allowed at 0.10. The 7 reaches the server only on a later
            // call made after that time.
            if (_wantedPointing == _reportedPointing || now < _nextPointingReport
                || !IsClientInitialized)
            {
                return;
            }
            // Recorded before the RPC, so an unchanged value is never sent twice.
            _reportedPointing = _wantedPointing;
            _nextPointingReport = now + PointingInterval;
            RequestPointing(_reportedPointing);
        }

        /// <summary>
        /// Указка места, от -1 до 1000; -1, если указки нет или места нет.
        /// </summary>
        public short PointingOf(int seat)
        {
            // Seats outside 0..7 give -1 instead of throwing.
            return seat >= 0 && seat < MaxSeats ? _shownPointing[seat] : CardPointing.None;
        }

        /// <summary>
        /// Сервер: собрать указки мест и разослать всем только перемены.
        /// </summary>
        public void SyncPointing(IReadOnlyList<IDurakDecider> deciders, int[] clientAtSeat)
        {
            double now = Time.unscaledTimeAsDouble;
            // _sentPointing is null until Attach, so nothing is sent before then, and the check
            // runs at most once per 0.1 s.
            if (_sentPointing == null || now < _nextPointingSync)
            {
                return;
            }
            _nextPointingSync = now + PointingInterval;
            // clientAtSeat must have at least as many entries as this loop visits.
            for (int seat = 0; seat < _sentPointing.Length && seat < deciders.Count; seat++)
            {
                short pointing = ServerPointingOf(seat, deciders[seat],
                    clientAtSeat[seat]);
                if (pointing != _sentPointing[seat])
                {
                    _sentPointing[seat] = pointing;
                    // Example: if seat 2 reads 5, 5, then 7 on three syncs, only two RPCs go out,
                    // one for the change from -1 to 5 and one for 7.
                    ShowPointing(seat, pointing);
                }
            }
        }

        private void StartPointing()
        {
            // Every seat starts at -1, so nothing is shown until someone reports.
            _playerPointing = NewPointing(_playerCount);
            _sentPointing = NewPointing(_playerCount);
            _pointingClient = new int[_playerCount];
            for (int i = 0; i < _playerCount; i++)
            {
                _pointingClient[i] = TableDeciders.NoPlayer;
            }
        }

        private short ServerPointingOf(int seat, IDurakDecider decider, int client)
        {
            // A seat whose decider is a ThinkingDecider takes its value from the decider, ignoring
            // any client report.
            if (decider is ThinkingDecider thinking)
            {
                return thinking.Pointing;
            }
            // A report counts only while the client that sent it still sits at the seat. If the
            // seat empties (-1) or passes to another client, it reads -1 until the new occupant
            // reports.
            return client != TableDeciders.NoPlayer && _pointingClient[seat] == client
                ? _playerPointing[seat]
                : CardPointing.None;
        }

        [ServerRpc(RequireOwnership = false)]
        private void RequestPointing(short pointing, NetworkConnection caller = null)
        {
            if (_playerPointing == null || caller == null || !caller.IsActive)
            {
                return;
            }
            int seat = _seats.FindSeatOfClient(caller.ClientId);
            // Spectators get a negative seat and are ignored here.
            if (seat < 0 || seat >= _playerPointing.Length)
            {
                return;
            }
            // Out-of-range values become -1 instead of being clamped: 1000 is kept and 1001 gives
            // -1.
            _playerPointing[seat] = pointing < CardPointing.None || pointing > CardPointing.Full ? CardPointing.None : pointing;
            _pointingClient[seat] = caller.ClientId;
        }

        [ObserversRpc]
        private void ShowPointing(int seat, short pointing)
        {
            // On the client, seats at or above MaxSeats are dropped, so a table with more than
            // eight players shows no pointing for those seats.
            if (seat >= 0 && seat < MaxSeats)
            {
                _shownPointing[seat] = pointing;
            }
        }

        private static short[] NewPointing(int count)
        {
            short[] pointing = new short[count];
            for (int i = 0; i < count; i++)
            {
                pointing[i] = CardPointing.None;
            }
            return pointing;
        }

        private const int MaxSeats = 8;

        public event Action ClientStateChanged;
        public event Action<DurakGameStart> GameStarted;
        public event Action<DurakEvent, bool> EventReceived;

        public DurakClientState ClientState => _clientState;
        public int ClientGameNumber { get; private set; }
        public int ClientPlayerCount { get; private set; }

        /// <summary>
        /// Both properties read the latest options the server sent to this client.
        /// </summary>
        public bool IsMyTurn => _options.IsRequired;
        public GamePhase MyTurnPhase => _options.Phase;

        /// <summary>
        /// От сервера: доступные ходы своего места.
        /// </summary>
        public DurakSeatOptions Options => _options;
        /// <summary>
        /// A client-local unscaled time: the server sends only a duration, and ReceiveYourTurn adds
        /// it to this client's own clock.
        /// </summary>
        public double MyTurnEndsAt { get; private set; }
        /// <summary>
        /// Set by ReceiveRejected. Cleared by a new game, by a new turn, or by an event from the
        /// viewer's own seat.
        /// </summary>
        public bool LastMoveRejected { get; private set; }

        private DurakClientState _clientState;
        private DurakTableSession _session;
        private int _playerCount;
        private int _deckCount;

        private DurakSeatOptions _options = new DurakSeatOptions();
        /// <summary>
        /// Server side: maps a client id to the seat its history was last built for, which
        /// RefreshViewers compares to detect a seat change.
        /// </summary>
        private readonly Dictionary<int, int> _viewerSeats = new Dictionary<int, int>();

        /// <summary>
        /// Server side: the options last sent for each seat, compared with fresh ones to skip
        /// identical sends.
        /// </summary>
        private DurakSeatOptions[] _sentOptions;

        // Клиент, которому разосланы ходы места, либо -1.
        private int[] _sentClients;

        /// <summary>
        /// A single buffer that FillOptions overwrites for each seat in turn.
        /// </summary>
        private readonly DurakSeatOptions _scratchOptions = new DurakSeatOptions();
        private DurakGame _optionsGame;
        /// <summary>
        /// Uses the event count as a version, and -1 forces the first sync to run.
        /// </summary>
        private int _optionsVersion = -1;

        /// <summary>
        /// Разослать сидящим их ходы, если партия изменилась.
        /// </summary>
        public void SyncOptions(int[] clientAtSeat)
        {
            DurakGame game = _session?.Game;
            // Skips the work when the game is the same, no event was added and no seat was marked
            // by ForgetSentOptions.
            if (game == null
                || (game == _optionsGame
                    && game.Events.Count == _optionsVersion
                    && !_optionsDirty))
            {
                return;
            }
            _optionsGame = game;
            _optionsVersion = game.Events.Count;
            _optionsDirty = false;
            for (int seat = 0; seat < _playerCount; seat++)
            {
                SyncSeatOptions(game, seat, clientAtSeat[seat]);
            }
        }

        private void SyncSeatOptions(DurakGame game, int seat, int clientId)
        {
            // An empty seat forgets its client, so whoever sits there next, even the same client,
            // gets a fresh send.
            if (clientId == TableDeciders.NoPlayer)
            {
                _sentClients[seat] = TableDeciders.NoPlayer;
                return;
            }
            game.FillOptions(seat, _scratchOptions);
            // Skips the send only when the same client already holds equal options.
            if (_sentClients[seat] == clientId && _sentOptions[seat].IsSameAs(_scratchOptions))
            {
                return;
            }
            _sentClients[seat] = clientId;
            // Copied into the seat's own instance because _scratchOptions is overwritten for the
            // next seat.
            _sentOptions[seat].CopyFrom(_scratchOptions);
            // If the client id has no connection, the seat is still recorded as sent to that id.
            if (ServerManager.Clients.TryGetValue(clientId, out NetworkConnection connection))
            {
                ReceiveOptions(connection, _scratchOptions);
            }
        }

        private void ForgetSentOptions(int seat)
        {
            // Spectators (-1) are ignored, and nothing happens before Attach creates the arrays.
            // Setting the dirty flag makes SyncOptions run even without new events, so a seat
            // whose client just had its options reset by a game start gets them again.
            if (seat >= 0 && _sentClients != null)
            {
                _sentClients[seat] = TableDeciders.NoPlayer;
                _optionsDirty = true;
            }
        }

        private bool _optionsDirty;

        public void SendRejected(int clientId)
        {
            if (ServerManager.Clients.TryGetValue(clientId, out NetworkConnection connection))
            {
                ReceiveRejected(connection);
            }
        }

        public override void Awake()
        {
            _seats = GetComponent<TableNetwork>();
        }

        public void Attach(DurakTableSession session, int playerCount, int deckCount)
        {
            // A null session throws before any state changes.
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _playerCount = playerCount;
            _deckCount = deckCount;
            _sentOptions = new DurakSeatOptions[playerCount];
            _sentClients = new int[playerCount];
            for (int i = 0; i < playerCount; i++)
            {
                _sentOptions[i] = new DurakSeatOptions();
                _sentClients[i] = TableDeciders.NoPlayer;
            }
            // From here on, every session start and event is broadcast.
            _session.GameStarted += SendGameStartToAll;
            _session.EventRaised += SendEventToAll;
            // Both of these read _playerCount, so they must run after it is set.
            StartEmotes();
            StartPointing();
        }

        public void Detach()
        {
            if (_session == null)
            {
                return;
            }
            // Only stops forwarding, leaving the arrays and limiter in place.
            _session.GameStarted -= SendGameStartToAll;
            _session.EventRaised -= SendEventToAll;
            _session = null;
        }

        public void Submit(DurakDecision decision)
        {
            // DurakTable must sit on the same GameObject.
            GetComponent<DurakTable>().SubmitDecision(decision);
        }

        public override void OnSpawnServer(NetworkConnection connection)
        {
            base.OnSpawnServer(connection);
            // A new observer gets the game start and a full replay of the events so far.
            SendHistory(connection);
        }

        public override void OnDespawnServer(NetworkConnection connection)
        {
            _viewerSeats.Remove(connection.ClientId);
            base.OnDespawnServer(connection);
        }

        public override void OnStopClient()
        {
            // Cleared so listeners see that no game is known after the client stops.
            _clientState = null;
            _options = new DurakSeatOptions();
            ClientStateChanged?.Invoke();
            base.OnStopClient();
        }

        public void RefreshViewers()
        {
            // Example: a spectator recorded as -1 who sits at seat 1 gets the whole history
            // resent, filtered for seat 1.
            foreach (NetworkConnection connection in Observers)
            {
                if (!_viewerSeats.TryGetValue(connection.ClientId, out int seat)
                    || seat != ViewerSeatOf(connection))
                {
                    SendHistory(connection);
                }
            }
        }

        public void SendYourTurn(int clientId, GamePhase phase, double seconds)
        {
            if (ServerManager.Clients.TryGetValue(clientId, out NetworkConnection connection))
            {
                // Only the duration is sent, narrowed to a float.
                ReceiveYourTurn(connection, phase, (float)seconds);
            }
        }

        private void SendGameStartToAll(int number)
        {
            foreach (NetworkConnection connection in Observers)
            {
                int viewer = ViewerSeatOf(connection);
                // Recorded so that RefreshViewers does not resend history to this connection.
                _viewerSeats[connection.ClientId] = viewer;
                ForgetSentOptions(viewer);
                ReceiveGameStart(connection, number, _playerCount, _deckCount, viewer, false);
            }
        }

        private void SendEventToAll(DurakEvent gameEvent)
        {
            foreach (NetworkConnection connection in Observers)
            {
                // Filtered separately for each connection, so a seat sees only what
                // DurakEventFilter allows for it.
                ReceiveEvent(connection,
                    DurakEventFilter.ForViewer(gameEvent, ViewerSeatOf(connection)), false);
            }
            if (gameEvent.Type == DurakEventType.GameEnded)
            {
                Debug.Log($"DurakTableFeed (сервер): {DescribeServerGame()}", this);
            }
        }

        private void SendHistory(NetworkConnection connection)
        {
            // With no game, the connection stays unrecorded, so a later RefreshViewers sends its
            // history.
            if (_session == null || _session.Game == null)
            {
                return;
            }
            int viewer = ViewerSeatOf(connection);
            _viewerSeats[connection.ClientId] = viewer;
            ForgetSentOptions(viewer);
            ReceiveGameStart(connection, _session.GameNumber, _playerCount,
                _deckCount, viewer, true);
            // Events are replayed in order and flagged as replay, so listeners can tell them from
            // live ones.
            foreach (DurakEvent gameEvent in _session.Game.Events)
            {
                ReceiveEvent(connection,
                    DurakEventFilter.ForViewer(gameEvent, viewer), true);
            }
        }

        private int ViewerSeatOf(NetworkConnection connection)
        {
            int seat = _seats.FindSeatOfClient(connection.ClientId);
            // Turns any negative seat into -1, the value used for spectators throughout.
            return seat >= 0 ? seat : -1;
        }

        [TargetRpc]
        private void ReceiveGameStart(
            NetworkConnection connection,
            int number,
            int playerCount,
            int deckCount,
            int viewer,
            bool isReplay)
        {
            // A fresh state discards the previous game, and the events that follow are applied to
            // it.
            _clientState = new DurakClientState(viewer, playerCount, deckCount);
            ClientGameNumber = number;
            ClientPlayerCount = playerCount;
            _options = new DurakSeatOptions();
            LastMoveRejected = false;
            GameStarted?.Invoke(new DurakGameStart(number, playerCount, deckCount, viewer, isReplay));
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        private void ReceiveYourTurn(NetworkConnection connection, GamePhase phase, float seconds)
        {
            MyTurnEndsAt = Time.unscaledTimeAsDouble + seconds;
            LastMoveRejected = false;
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        private void ReceiveOptions(NetworkConnection connection, DurakSeatOptions options)
        {
            _options = options;
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        private void ReceiveRejected(NetworkConnection connection)
        {
            LastMoveRejected = true;
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        private void ReceiveEvent(NetworkConnection connection, DurakEvent gameEvent, bool isReplay)
        {
            // An event before any game start has nothing to apply to, so it is logged and dropped.
            if (_clientState == null)
            {
                Debug.LogError($"DurakTableFeed: событие {gameEvent.Type} пришло раньше начала партии.", this);
                return;
            }
            _clientState.Apply(gameEvent);
            EventReceived?.Invoke(gameEvent, isReplay);
            // Only an event from the viewer's own seat clears the rejected flag, and seatless (-1)
            // events never do.
            if (gameEvent.Seat == _clientState.Viewer && gameEvent.Seat != -1)
            {
                LastMoveRejected = false;
            }
            ClientStateChanged?.Invoke();
            if (gameEvent.Type == DurakEventType.GameEnded)
            {
                Debug.Log(
                    $"DurakTableFeed (клиент, место {_clientState.Viewer}): {DescribeClientGame()}",
                    this);
            }
        }

        private string DescribeServerGame()
        {
            DurakGame game = _session.Game;
            var hands = new StringBuilder();
            for (int i = 0; i < _playerCount; i++)
            {
                // Builds comma-separated hand sizes, for example 0,3,5 for three players.
                hands.Append(i > 0 ? "," : string.Empty).Append(game.HandOf(i).Count);
            }
            return $"партия {_session.GameNumber} окончена, проигравший {game.Loser}; в руках {hands}; бито {game.DiscardCount}; в колоде {game.DeckRemaining}.";
        }

        private string DescribeClientGame()
        {
            var hands = new StringBuilder();
            for (int i = 0; i < ClientPlayerCount; i++)
            {
                hands.Append(i > 0 ? "," : string.Empty).Append(_clientState.HandCount(i));
            }
            return $"партия {ClientGameNumber} окончена, проигравший {_clientState.Loser}; в руках {hands}; бито {_clientState.DiscardCount}; в колоде {_clientState.DeckRemaining}.";
        }
    }
}
