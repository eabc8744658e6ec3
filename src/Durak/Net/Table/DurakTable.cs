/*
 * The owner of a Durak table, like TableRound for Blackjack. The room's options become the
 * DurakRules (TryAccept refuses options it cannot read) and BeginSession sizes TableNetwork before
 * the table is spawned. On the server it keeps a decider per seat (a thinking bot, or the seated
 * client's PlayerDecider wired to the feed), runs the series of games and ticks it each frame with
 * the feed's options and pointing. Clients send their moves through SubmitDecision.
 */
using System;
using Durak.Core.Game;
using Durak.Core.Rules;
using FishNet.Connection;
using FishNet.Object;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Core.Seats;
using Platform.Net.Seats;
using UnityEngine;

namespace Durak.Net.Table
{
    /// <summary>
    /// Стол дурака: правила комнаты, решатели мест и серия партий на сервере.
    /// </summary>
    [RequireComponent(typeof(TableNetwork))]
    public sealed class DurakTable : NetworkBehaviour, IGameSession, IRoomSettingsCheck
    {
        [Tooltip("Сколько секунд у игрока на обязательный ход; потом за него ходит бот.")]
        [SerializeField] float _turnSeconds = 20f;
        [Tooltip("Сколько бот думает над обязательным ходом.")]
        [SerializeField] float _botThinkSeconds = 1f;
        [Tooltip("Сколько показывать итог партии до новой раздачи.")]
        [SerializeField] float _pauseSeconds = 5f;

        DurakRules _rules = new DurakRules();
        bool _sessionRunning;

        TableNetwork _seats;
        DurakTableFeed _feed;
        TableDeciders _deciders;
        DurakTableSession _session;
        /// <summary>Client id at each seat, or TableDeciders.NoPlayer; rebuilt on seat changes.</summary>
        int[] _clientAtSeat;

        public bool IsSessionRunning => _sessionRunning;

        public event Action SessionEnded;

        public bool TryAccept(RoomSettings settings, out string problem) =>
            TryReadRules(settings.Options, out _, out problem);

        public void BeginSession(RoomSettings settings)
        {
            TryReadRules(settings.Options, out _rules, out _);
            GetComponent<TableNetwork>().Configure(settings.SeatCount, settings.BotCount);
            _sessionRunning = true;
        }

        /// <summary>
        /// Options "deck", "trump", "throwin" (enum member names) and "transfer" (true|false); a
        /// missing key keeps the DurakRules default, an unreadable value is the problem.
        /// </summary>
        static bool TryReadRules(GameOptions options, out DurakRules rules, out string problem)
        {
            rules = new DurakRules();
            problem = null;
            if (TryRead(options, "deck", out DeckSize deck, ref problem)) rules.Deck = deck;
            if (TryRead(options, "trump", out TrumpMode trump, ref problem)) rules.Trump = trump;
            if (TryRead(options, "throwin", out ThrowInMode throwIn, ref problem)) rules.ThrowIn = throwIn;
            if (options.TryGet("transfer", out string text))
            {
                if (bool.TryParse(text, out bool transfer)) rules.TransferEnabled = transfer;
                else problem = $"Перевод: «{text}» — не true и не false.";
            }
            return problem == null;
        }

        static bool TryRead<T>(GameOptions options, string key, out T value, ref string problem) where T : struct, Enum
        {
            value = default;
            if (!options.TryGet(key, out string text)) return false;
            if (Enum.TryParse(text, out value) && Enum.IsDefined(value)) return true;
            problem = $"Настройка «{key}»: значения «{text}» нет.";
            return false;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            _seats = GetComponent<TableNetwork>();
            _feed = GetComponent<DurakTableFeed>();

            // TableNetwork sits before this component and has published its seats already.
            int seatCount = _seats.SeatCount;
            _clientAtSeat = new int[seatCount];
            _deciders = new TableDeciders(seatCount,
                seat => new ThinkingDecider(new BotDecider(), _botThinkSeconds, Clock),
                NewPlayer);
            _session = new DurakTableSession(_rules, _deciders.Current, Clock, _pauseSeconds,
                SeededRandom.CreateUnpredictable);
            _feed.Attach(_session, seatCount, (int)_rules.Deck);

            _seats.SeatsChanged += OnSeatsChanged;
            OnSeatsChanged();
        }

        public override void OnStopServer()
        {
            _seats.SeatsChanged -= OnSeatsChanged;
            _feed.Detach();
            _session = null;
            base.OnStopServer();
        }

        PlayerDecider NewPlayer(int seat, int clientId)
        {
            var player = new PlayerDecider(clientId, new BotDecider(), _turnSeconds, Clock);
            player.Asked += (phase, seconds) => _feed.SendYourTurn(clientId, phase, seconds);
            player.Rejected += () => _feed.SendRejected(clientId);
            return player;
        }

        void OnSeatsChanged()
        {
            for (int seat = 0; seat < _clientAtSeat.Length; seat++)
            {
                _clientAtSeat[seat] = _seats.GetOccupancy(seat) == SeatOccupancy.Player
                    ? _seats.GetSlot(seat).OwnerClientId
                    : TableDeciders.NoPlayer;
            }
            _deciders.Sync(_clientAtSeat, _session.SetDecider);
            _feed.RefreshViewers();
        }

        void Update()
        {
            // Only the server holds a session.
            if (_session == null) return;
            _session.Tick();
            _feed.SyncOptions(_clientAtSeat);
            _feed.SyncPointing(_deciders.Current, _clientAtSeat);
        }

        /// <summary>
        /// Ход своего места: сервер принимает его только от клиента, который сидит на месте, и
        /// отдаёт его решателю этого места с текущей версией партии.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SubmitDecision(DurakDecision decision, NetworkConnection caller = null)
        {
            int seat = _seats.FindSeatOfClient(caller.ClientId);
            PlayerDecider player = seat >= 0 ? _deciders.PlayerAt(seat) : null;
            if (player == null || player.ClientId != caller.ClientId) return;
            player.Submit(decision, _session.Game.Events.Count);
        }

        static double Clock() => Time.unscaledTimeAsDouble;
    }
}
