using System.Collections.Generic;
using Blackjack.Bots;
using Blackjack.Core.Betting;
using Blackjack.Core.Cards;
using Blackjack.Core.Rules;
using Blackjack.Core.Round;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Core.Seats;
using Platform.Net.Seats;
using UnityEngine;

namespace Blackjack.Net.Round
{
    /// <summary>
    /// The round on the table: plays hands of blackjack for the seats that
    /// <c>Platform.Net.Seats.TableNetwork</c> holds and shows every step to
    /// the clients, with pauses long enough for the animations.
    /// </summary>
    /// <remarks>
    /// <para>The machine may run on the server only.</para>
    /// </remarks>
    [RequireComponent(typeof(TableNetwork))]
    public sealed class TableRound : NetworkBehaviour, IRoundEventSource, IGameSession, IRoomSettingsCheck
    {
        /// <summary>
        /// Every seat starts with this many chips, and bots are refilled with the same amount.
        /// </summary>
        [SerializeField] int _startingMoney = 1000;
        /// <summary>
        /// This is the bet the bots use and the amount a bot must cover before it is refilled; the
        /// player provider also receives it.
        /// </summary>
        [SerializeField] int _betAmount = 100;
        /// <summary>
        /// The seconds a player has for a bet, an insurance answer or a turn; it is sent to the
        /// screen along with each question.
        /// </summary>
        [SerializeField] float _decisionTimeoutSeconds = 15f;
        [SerializeField] float _botThinkSeconds = 1.2f;

        [Header("Темп: сколько ждать, пока событие показывают")]
        [Tooltip("Перелёт карты из башмака и её приземление.")]
        [SerializeField] float _cardPauseSeconds = 0.45f;
        [Tooltip("Жест решения: стук по столу, ладонь над картами. Длина анимации.")]
        [SerializeField] float _gesturePauseSeconds = 3.0f;
        [Tooltip("Реакция на итог руки: радость или досада.")]
        [SerializeField] float _outcomePauseSeconds = 1.5f;
        [Tooltip("Фишки выкладываются на бокс.")]
        [SerializeField] float _betPauseSeconds = 0.3f;

        bool _sessionRunning;

        TableNetwork _table;

        RulesConfig _rules;
        Shoe _shoe;
        RoundStateMachine _machine;
        Seat[] _seats;

        NetworkPlayerProvider[] _playerProviders;
        ThinkingProvider[] _botProviders;
        readonly List<Seat> _activeSeats = new List<Seat>();

        public readonly SyncList<int> _bankrolls = new SyncList<int>();

        bool _roundRunning;

        int _sentEventCount;
        float _nextStepAt;
        int _announcedTurnSeat = -1;
        int _announcedBetSeat = -1;
        int _announcedInsuranceSeat = -1;

        public bool IsSessionRunning { get { return _sessionRunning; } }

        public event System.Action SessionEnded;

        /// <summary>
        /// A table seats at most five. The table rules come from
        /// <see cref="RulesConfig"/>, so room options are refused.
        /// </summary>
        public bool TryAccept(RoomSettings settings, out string problem)
        {
            // Five is the seat limit of the table; a larger room is refused with a message that
            // names both numbers.
            if (settings.SeatCount > TableLimits.MaxSeats)
            {
                problem = string.Format(
                    "Стол блэкджека держит не больше {0} мест, заказано {1}.",
                    TableLimits.MaxSeats, settings.SeatCount);

                return false;
            }

            // Any room option is refused, because the table rules come from RulesConfig; an empty
            // option set leaves the problem null, which is what makes the result true.
            problem = settings.Options.IsEmpty
                ? null
                : string.Format(
                    "У блэкджека правила стола задаёт RulesConfig, а не комната; получено «{0}».",
                    settings.Options);

            return problem == null;
        }

        public void BeginSession(RoomSettings settings)
        {
            // Without settings the table is not configured and the session is not marked as
            // running.
            if (settings == null)
            {
                Debug.LogError("TableRound: настроек комнаты нет, стол собрать не из чего.", this);
                return;
            }

            GetComponent<TableNetwork>().Configure(settings.SeatCount, settings.BotCount);
            _sessionRunning = true;
        }

        /// <summary>Arrives in the order the server announced it.</summary>
        public event System.Action<RoundEvent> EventReceived;

        /// <summary>
        /// The legal actions (a bit mask) and the seconds for one seat's turn.
        /// The server still checks every action it receives.
        /// </summary>
        public event System.Action<int, int, float> TurnOptionsReceived;

        /// <summary>
        /// The screen of <paramref name="seatIndex"/> sets its chips: how
        /// much, up to how much, and the seconds it has for it. The sum comes
        /// back in <see cref="SubmitBet"/>, under the same clock.
        /// </summary>
        public event System.Action<int, int, int, float> BetRequestReceived;

        /// <summary>
        /// The screen of a seat sees the insurance question of the up-card
        /// ace: half the bet against the blackjack. The seat is in the
        /// arguments, so each screen picks its own question.
        /// </summary>
        public event System.Action<int, float> InsuranceRequestReceived;

        /// <summary>
        /// How many chips the player has left, for the wallet on the screen.
        /// It is synchronized, so every screen can read it.
        /// </summary>
        public int GetBankroll(int seatIndex)
        {
            // An index outside the synchronized list reads as zero chips instead of throwing,
            // which covers screens that ask before the list has arrived.
            if (seatIndex < 0 || seatIndex >= _bankrolls.Count)
            {
                return 0;
            }

            return _bankrolls[seatIndex];
        }

        /// <summary>Whether a round is being played.</summary>
        public bool IsRoundRunning { get { return _roundRunning; } }

        public int RoundsPlayed { get; private set; }

        public override void OnStartServer()
        {
            base.OnStartServer();

            _table = GetComponent<TableNetwork>();

            _rules = new RulesConfig();
            // The rules are validated before the shoe and the machine are built from them.
            _rules.Validate();

            // The shoe gets an unpredictable seed, so deals cannot be repeated from run to run.
            _shoe = new Shoe(_rules.DeckCount, _rules.Penetration, SeededRandom.CreateUnpredictable());
            _machine = new RoundStateMachine(_rules, _shoe);

            CreateSeats();
            // Balances are published right away, so clients see every seat's starting money before
            // the first round.
            PublishBankrolls();

            _table.SeatsChanged += OnSeatsChanged;
        }

        /// <summary>
        /// Sent from a UI screen; who is bet for travels with the message.
        /// Ignored from every connection except the one whose seat is asked
        /// to bet.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SubmitBet(int amount, NetworkConnection caller = null)
        {
            int seat = FindBettingSeat(caller);
            if (seat >= 0)
            {
                _playerProviders[seat].SubmitBet(amount);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void SkipRound(NetworkConnection caller = null)
        {
            int seat = FindBettingSeat(caller);
            if (seat >= 0)
            {
                _playerProviders[seat].SubmitSitOut();
            }
        }

        int FindBettingSeat(NetworkConnection caller)
        {
            // Without a caller, a machine or a running round there is no seat to bet for, so -1 is
            // returned.
            if (caller == null || _machine == null || !_roundRunning)
            {
                return -1;
            }

            int seat = FindSeatOfClient(caller.ClientId);
            // A bet or a sit-out is accepted only from the connection whose seat the machine is
            // waiting on for a bet right now; every other sender gets -1 and the message is
            // dropped.
            if (seat < 0 || _machine.AwaitingBetSeatIndex != seat)
            {
                return -1;
            }

            return seat;
        }

        [ServerRpc(RequireOwnership = false)]
        public void SubmitInsurance(bool take, NetworkConnection caller = null)
        {
            if (caller == null || _machine == null || !_roundRunning)
            {
                return;
            }

            int seat = FindSeatOfClient(caller.ClientId);
            // Insurance is taken only from the seat asked right now, so a late or repeated answer
            // after the question has moved on is ignored.
            if (seat < 0 || _machine.AwaitingInsuranceSeatIndex != seat)
            {
                return;
            }

            _playerProviders[seat].SubmitInsurance(take);
        }

        [ServerRpc(RequireOwnership = false)]
        public void SubmitAction(PlayerAction action, NetworkConnection caller = null)
        {
            if (caller == null || _machine == null || !_roundRunning)
            {
                return;
            }

            int seat = FindSeatOfClient(caller.ClientId);
            // An action counts only while it is this seat's turn; the provider still receives it,
            // and the allowed-action mask sent to the screen does not replace the server's own
            // check.
            if (seat < 0 || _machine.AwaitingSeatIndex != seat)
            {
                return;
            }

            _playerProviders[seat].SubmitAction(action);
        }

        #region Catch-up

        public override void OnSpawnServer(NetworkConnection connection)
        {
            base.OnSpawnServer(connection);

            if (_roundRunning && _machine != null)
            {
                ReplayRound(connection);
            }
        }

        /// <summary>
        /// Sends every event that was already shown, quietly: the moments that
        /// only exist to be watched (decision gestures and hand outcomes) are
        /// left out. The question a seat is being asked right now is sent
        /// again.
        /// </summary>
        void ReplayRound(NetworkConnection connection)
        {
            IReadOnlyList<RoundEvent> events = _machine.Events;

            // Only events up to the sent count are replayed; the ones the machine has recorded but
            // the pacing has not yet shown will reach this connection through the normal observers
            // broadcast.
            for (int i = 0; i < _sentEventCount; i++)
            {
                RoundEvent roundEvent = events[i];

                // Gestures and outcomes are skipped because they only exist to be watched;
                // replaying them would play old animations on the late joiner's screen.
                if (roundEvent.Type == RoundEventType.PlayerActed
                    || roundEvent.Type == RoundEventType.HandSettled)
                {
                    continue;
                }

                ReplayEvent(connection, roundEvent);
            }

            // The pending questions are sent again after the history so the late joiner's screen
            // ends on the question that is open now.
            if (_announcedBetSeat >= 0)
            {
                ReplayEvent(connection, RoundEvent.BetRequested(_announcedBetSeat));
            }

            if (_announcedInsuranceSeat >= 0)
            {
                ReplayEvent(connection, RoundEvent.InsuranceRequested(_announcedInsuranceSeat));
            }

            if (_announcedTurnSeat >= 0)
            {
                ReplayEvent(connection, RoundEvent.TurnStarted(
                    _announcedTurnSeat, _machine.AwaitingHandIndex));
            }
        }

        [TargetRpc]
        void ReplayEvent(NetworkConnection connection, RoundEvent roundEvent)
        {
            if (EventReceived != null)
            {
                EventReceived(roundEvent);
            }
        }

        #endregion

        public override void OnStopServer()
        {
            if (_table != null)
            {
                // The handler is detached only if OnStartServer got far enough to find the table.
                _table.SeatsChanged -= OnSeatsChanged;
            }

            base.OnStopServer();
        }

        /// <summary>
        /// Drives the running round on the server, one step per frame.
        /// </summary>
        void Update()
        {
            // Clients also run Update, but only the server drives the machine, and only after it
            // was built in OnStartServer.
            if (!IsServerInitialized || _machine == null)
            {
                return;
            }

            if (_roundRunning)
            {
                AdvanceRound();
            }
        }

        /// <summary>
        /// Sent from a UI. Starting again is blocked while the current round
        /// is playing, which also keeps a double click from dealing twice.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void RequestStartRound(NetworkConnection caller = null)
        {
            // A round that is already running blocks a new start, so two requests cannot deal
            // twice.
            if (_machine == null || _roundRunning)
            {
                return;
            }

            BeginRound();
        }

        void CreateSeats()
        {
            _seats = new Seat[_table.SeatCount];
            _playerProviders = new NetworkPlayerProvider[_table.SeatCount];
            _botProviders = new ThinkingProvider[_table.SeatCount];

            BasicStrategyProvider strategy = new BasicStrategyProvider(_betAmount);

            for (int i = 0; i < _seats.Length; i++)
            {
                _botProviders[i] = new ThinkingProvider(strategy, _botThinkSeconds);
                _playerProviders[i] = new NetworkPlayerProvider(_betAmount, _decisionTimeoutSeconds);

                _seats[i] = new Seat(i, new Bankroll(_startingMoney)) { Provider = _botProviders[i] };
            }
        }

        /// <summary>
        /// Assembles the players for one round and deals it. Empty seats are
        /// left out; a bot that runs short is refilled, and a seat that cannot
        /// cover the minimum bet sits this round out.
        /// </summary>
        void BeginRound()
        {
            AssignProviders();
            CollectSeatsThatCanBet();

            // With no seat able to bet, no round starts and the running flag stays false, so a
            // later request can try again.
            if (_activeSeats.Count == 0)
            {
                return;
            }

            // The pacing counters are reset after the machine starts the new round, because the
            // sent count indexes into the event list of the current round.
            _machine.StartRound(_activeSeats);

            _roundRunning = true;
            _sentEventCount = 0;
            _announcedTurnSeat = -1;
            _announcedBetSeat = -1;
            _announcedInsuranceSeat = -1;
            _nextStepAt = 0f;
        }

        void CollectSeatsThatCanBet()
        {
            _activeSeats.Clear();

            for (int i = 0; i < _seats.Length; i++)
            {
                SeatOccupancy occupancy = _table.GetSlot(i).Occupancy;
                if (occupancy == SeatOccupancy.Empty)
                {
                    continue;
                }

                // A bot that cannot cover the usual bet gets the starting money again, so bots
                // keep playing; players are not refilled.
                if (occupancy == SeatOccupancy.Bot && !_seats[i].Bankroll.CanAfford(_betAmount))
                {
                    _seats[i].Bankroll.Deposit(_startingMoney);
                }

                // A seat that cannot cover the table minimum sits out this round but keeps its
                // chair.
                if (!_seats[i].Bankroll.CanAfford(_rules.MinBet))
                {
                    continue;
                }

                _activeSeats.Add(_seats[i]);
            }
        }

        void AssignProviders()
        {
            for (int i = 0; i < _seats.Length; i++)
            {
                // Player providers are reset before each round, so an answer left over from the
                // last round cannot be taken as the first answer of this one.
                _playerProviders[i].Reset();
            }

            SwapProvidersForOccupancy();
        }

        void SwapProvidersForOccupancy()
        {
            for (int i = 0; i < _seats.Length; i++)
            {
                bool playerSeat = _table.GetSlot(i).Occupancy == SeatOccupancy.Player;
                // Any seat not held by a player, empty ones included, gets its bot provider; empty
                // seats are then left out when the round is assembled.
                _seats[i].Provider = playerSeat ? _playerProviders[i] : _botProviders[i];
            }
        }

        void OnSeatsChanged()
        {
            if (IsServerInitialized && _seats != null)
            {
                // Providers follow the seats as soon as they change, even mid-round, so a player
                // who leaves is replaced by the bot for the rest of that round.
                SwapProvidersForOccupancy();
            }
        }

        /// <summary>
        /// One step: show the next event that is due, tell the seat it is
        /// asked to act, or close out the round. The pause is only known once
        /// the event is out, so it starts then.
        /// </summary>
        void AdvanceRound()
        {
            // Every event already recorded is sent first, one per call, each followed by its own
            // pause; only once the clients have caught up does the round look at questions or move
            // the machine on, so screens never show a decision before the cards that led to it.
            if (Time.time < _nextStepAt)
            {
                return;
            }

            if (_sentEventCount < _machine.Events.Count)
            {
                SendNextEvent();
                return;
            }

            // Balances are published before any question goes out, so a bet screen opens with the
            // wallet already up to date.
            PublishBankrolls();
            // Bet, insurance and turn are each announced once, when the seat the machine waits on
            // changes; calling these every frame sends nothing while the value stays the same.
            AnnounceBetIfChanged();
            AnnounceInsuranceIfChanged();
            AnnounceTurnIfChanged();

            // A finished machine is never advanced again; closing the round here stops the
            // per-frame driving in Update.
            if (_machine.IsFinished)
            {
                CheckRoundFinished();
            }
            else if (_machine.Advance())
            {
                // A step of the machine can end one turn and begin another for the same seat, so
                // the turn marker is cleared to force a fresh announcement even when the seat
                // index does not change.
                _announcedTurnSeat = -1;
            }
        }

        void SendNextEvent()
        {
            RoundEvent roundEvent = _machine.Events[_sentEventCount];
            _sentEventCount++;

            SendEvent(roundEvent);
            // The pause is counted from the moment the event goes out, because its length depends
            // on the type of the event just shown.
            _nextStepAt = Time.time + GetPauseSeconds(roundEvent);
        }

        float GetPauseSeconds(RoundEvent shown)
        {
            switch (shown.Type)
            {
                case RoundEventType.CardDealt:
                    return _cardPauseSeconds;
                case RoundEventType.PlayerActed:
                    return _gesturePauseSeconds;
                case RoundEventType.HandSettled:
                    return _outcomePauseSeconds;
                case RoundEventType.BetPlaced:
                    return _betPauseSeconds;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Announces the seat the machine now waits on for a bet, with the
        /// limits and the clock.
        /// </summary>
        void AnnounceBetIfChanged()
        {
            int seat = _machine.AwaitingBetSeatIndex;
            if (seat == _announcedBetSeat)
            {
                return;
            }

            // The marker is stored even when the seat is -1, so the next seat that is asked,
            // including the same one again later, counts as a change.
            _announcedBetSeat = seat;
            if (seat >= 0)
            {
                SendEvent(RoundEvent.BetRequested(seat));
                SendBetRequest(seat, _rules.MinBet, _rules.MaxBet, _decisionTimeoutSeconds);
            }
        }

        [ObserversRpc]
        void SendBetRequest(int seatIndex, int minBet, int maxBet, float seconds)
        {
            if (BetRequestReceived != null)
            {
                BetRequestReceived(seatIndex, minBet, maxBet, seconds);
            }
        }

        /// <summary>
        /// Copies every seat's bankroll into the synchronized list, so every
        /// screen can read the wallet.
        /// </summary>
        void PublishBankrolls()
        {
            // The synchronized list grows to one entry per seat before indexing, and only changed
            // values are written so unchanged wallets send no updates.
            while (_bankrolls.Count < _seats.Length)
            {
                _bankrolls.Add(0);
            }

            for (int i = 0; i < _seats.Length; i++)
            {
                if (_bankrolls[i] != _seats[i].Bankroll.Amount)
                {
                    _bankrolls[i] = _seats[i].Bankroll.Amount;
                }
            }
        }

        void AnnounceInsuranceIfChanged()
        {
            int seat = _machine.AwaitingInsuranceSeatIndex;
            if (seat == _announcedInsuranceSeat)
            {
                return;
            }

            _announcedInsuranceSeat = seat;
            if (seat >= 0)
            {
                SendEvent(RoundEvent.InsuranceRequested(seat));
                SendInsuranceRequest(seat, _decisionTimeoutSeconds);
            }
        }

        [ObserversRpc]
        void SendInsuranceRequest(int seatIndex, float seconds)
        {
            if (InsuranceRequestReceived != null)
            {
                InsuranceRequestReceived(seatIndex, seconds);
            }
        }

        void AnnounceTurnIfChanged()
        {
            int seat = _machine.AwaitingSeatIndex;
            if (seat == _announcedTurnSeat)
            {
                return;
            }

            _announcedTurnSeat = seat;
            if (seat >= 0)
            {
                SendEvent(RoundEvent.TurnStarted(seat, _machine.AwaitingHandIndex));
                SendTurnOptions(seat, GetAllowedActions(seat), GetDecisionSeconds(seat));
            }
        }

        static readonly PlayerAction[] AllActions =
        {
            PlayerAction.Hit,
            PlayerAction.Stand,
            PlayerAction.Split,
            PlayerAction.Double,
            PlayerAction.Surrender
        };

        int GetAllowedActions(int seatIndex)
        {
            Seat seat = _seats[seatIndex];
            int handIndex = _machine.AwaitingHandIndex;

            int mask = 0;
            foreach (PlayerAction action in AllActions)
            {
                if (ActionValidator.IsAllowed(action, seat, handIndex, _rules))
                {
                    // Each allowed action sets the bit at its enum value; for example, if Hit were
                    // 0 and Stand were 1, allowing both would give a mask of 3.
                    mask |= 1 << (int)action;
                }
            }

            return mask;
        }

        float GetDecisionSeconds(int seatIndex)
        {
            // Seats not held by a player are given the bot think time, so the screen's clock
            // matches how long the bot takes.
            if (_table.GetSlot(seatIndex).Occupancy != SeatOccupancy.Player)
            {
                return _botThinkSeconds;
            }

            return _decisionTimeoutSeconds;
        }

        [ObserversRpc]
        void SendTurnOptions(int seatIndex, int allowedActions, float seconds)
        {
            if (TurnOptionsReceived != null)
            {
                TurnOptionsReceived(seatIndex, allowedActions, seconds);
            }
        }

        void CheckRoundFinished()
        {
            // Finishing is checked again here, so the round ends and is counted only once the
            // machine reports it finished.
            if (!_machine.IsFinished)
            {
                return;
            }

            _roundRunning = false;
            RoundsPlayed++;
        }

        [ObserversRpc]
        void SendEvent(RoundEvent roundEvent)
        {
            if (EventReceived != null)
            {
                EventReceived(roundEvent);
            }
        }

        /// <summary>
        /// The chair <paramref name="clientId"/> sits in, or -1 for a spectator.
        /// </summary>
        int FindSeatOfClient(int clientId)
        {
            // Only chairs held by players are matched, so a bot seat never maps to a client and
            // spectators get -1.
            for (int i = 0; i < _table.SeatCount; i++)
            {
                SeatSlot slot = _table.GetSlot(i);
                if (slot.Occupancy == SeatOccupancy.Player && slot.OwnerClientId == clientId)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
