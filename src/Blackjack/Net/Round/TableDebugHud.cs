/*
 * Draws an IMGUI side panel for one blackjack table and turns its buttons into requests to the
 * table and round components. Round events from the presentation queue feed two handlers in order:
 * the shared ClientTableState, which keeps cards, bets and pending seats, and UpdateStatus, which
 * sets the headline and starts countdowns. Turn options and bet requests from the round are only
 * stored on arrival. Their countdown starts once a TurnStarted or BetRequested event names the
 * same seat. Each OnGUI pass reads this state and redraws the dealer, seats, start, betting,
 * insurance and action controls.
 */
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using FishNet.Connection;
using Platform.Cards;
using Platform.Core.Seats;
using Platform.Net.Seats;
using System.Collections.Generic;
using UnityEngine;

namespace Blackjack.Net.Round
{
    /// <summary>
    /// Debug HUD drawn with IMGUI: round status, dealer and seat hands, seating, betting,
    /// insurance and turn actions for the local player.
    /// </summary>
    public sealed class TableDebugHud : MonoBehaviour
    {
        /// <summary>
        /// Panel width in pixels. OnGUI anchors the panel to the right edge with a 10-pixel margin,
        /// so its left edge sits at Screen.width minus 430.
        /// </summary>
        private const int PanelWidth = 420;

        /// <summary>Quick bet buttons.</summary>
        private static readonly int[] BetSteps = { 10, 25, 100 };

        /// <summary>
        /// Receives every presentation event before UpdateStatus does, because OnEnable adds Apply
        /// first. All hand, bet and pending-seat reads in the draw methods come from here.
        /// </summary>
        private readonly ClientTableState _state = new ClientTableState();

        // The turn deadline, counted down locally: the server says how many seconds it gave,
        // we add our reading of the clock when the message arrived, and the label is the difference.
        private int _deadlineSeat = -1;
        private float _deadlineSeconds;
        private float _deadlineReceivedAt;
        /// <summary>
        /// Bit mask indexed by PlayerAction value and read by IsAllowed. It is not cleared when a
        /// turn ends, so the buttons also depend on ActiveSeatIndex.
        /// </summary>
        private int _allowedActions;
        /// <summary>
        /// Absolute Time.time at which the local turn ends, or -1 when no countdown runs. At -1,
        /// SecondsLeft reports 0.
        /// </summary>
        private float _turnEndsAt = -1f;

        // Bet limits, taken from the server's last bet request.
        private int _minBet = 10;
        /// <summary>
        /// Defaults apply until the first bet request. After that, clamping in ArmBetCountdown and
        /// the bet buttons uses whichever limits arrived last.
        /// </summary>
        private int _maxBet = 500;

        // Filled in before the board says so; one panel has only one local seat to bid from.
        private int _betDeadlineSeat = -1;
        private float _betDeadlineSeconds;
        private float _betDeadlineReceivedAt;
        /// <summary>
        /// Absolute end of the bid countdown, or -1. BetPlaced resets it.
        /// </summary>
        private float _betEndsAt = -1f;
        /// <summary>
        /// Headline drawn in bold at the top of the panel. Event types that UpdateStatus does not
        /// handle leave it unchanged.
        /// </summary>
        private string _status = "Ждём начала раунда…";

#pragma warning disable 0649
        /// <summary>
        /// When this is empty, ApplyFont logs an error on every OnGUI pass and the skin keeps its
        /// current font.
        /// </summary>
        [Tooltip("Шрифт панели: во встроенном нет ни кириллицы, ни мастей.")]
        [SerializeField] private Font _font;
#pragma warning restore 0649

        /// <summary>
        /// All three references are looked up on this GameObject in Awake. _table is used without a
        /// null check by the draw methods, while _round and _presentation are checked where events
        /// are wired.
        /// </summary>
        private TableNetwork _table;
        private TableRound _round;
        private IRoundPresentation _presentation;

        /// <summary>
        /// Amount shown on the bet button. It is 0 until the first bid; after that ArmBetCountdown
        /// keeps the previous choice and re-clamps it to the current limits.
        /// </summary>
        private int _chosenBet;

        private void Awake()
        {
            _table = GetComponent<TableNetwork>();
            _round = GetComponent<TableRound>();
            _presentation = GetComponent<IRoundPresentation>();

            if (_presentation == null)
            {
                Debug.LogError("TableDebugHud: рядом нет очереди показа, панель разойдётся со столом.", this);
            }
        }

        private void OnEnable()
        {
            if (_round != null)
            {
                _round.TurnOptionsReceived += OnTurnOptions;
                _round.BetRequestReceived += OnBetRequest;
            }
            if (_presentation == null)
            {
                return;
            }
            // Apply runs before UpdateStatus for each event. OnDisable can remove both handlers
            // because _state is readonly and stays the same instance for the component's life.
            _presentation.EventReceived += _state.Apply;
            _presentation.EventReceived += UpdateStatus;
        }

        private void OnDisable()
        {
            if (_round != null)
            {
                _round.TurnOptionsReceived -= OnTurnOptions;
                _round.BetRequestReceived -= OnBetRequest;
            }
            if (_presentation == null)
            {
                return;
            }
            _presentation.EventReceived -= _state.Apply;
            _presentation.EventReceived -= UpdateStatus;
        }

        /// <summary>
        /// Only stores the options with the local receipt time. Nothing counts down until a
        /// TurnStarted event for the same seat reaches ArmCountdown.
        /// </summary>
        private void OnTurnOptions(int seatIndex, int allowedActions, float seconds)
        {
            _deadlineSeat = seatIndex;
            _deadlineSeconds = seconds;
            _deadlineReceivedAt = Time.time;
            _allowedActions = allowedActions;
        }

        /// <summary>
        /// Each action owns the bit at its enum value. For example, an action whose value is 2 is
        /// allowed only when bit value 4 is set in the mask.
        /// </summary>
        private bool IsAllowed(PlayerAction action)
        {
            return (_allowedActions & (1 << (int)action)) != 0;
        }

        /// <summary>
        /// The new limits take effect at the next clamp. As with OnTurnOptions, the deadline waits
        /// for a BetRequested event for the same seat.
        /// </summary>
        private void OnBetRequest(int seatIndex, int minBet, int maxBet, float seconds)
        {
            _minBet = minBet;
            _maxBet = maxBet;
            _betDeadlineSeat = seatIndex;
            _betDeadlineSeconds = seconds;
            _betDeadlineReceivedAt = Time.time;
        }

        // Without a countdown received for that seat nothing is drawn for it.
        private void ArmBetCountdown(int seatIndex)
        {
            // Example: a request for seat 2 at Time.time 40 with 20 seconds, followed by
            // BetRequested for seat 2, gives an end of 60, while BetRequested for seat 3 gives -1.
            // The clamp below uses limits 10 to 500 with a bankroll of 60: a first bid of 0
            // becomes 10, and a previous 135 becomes 60.
            _betEndsAt = seatIndex == _betDeadlineSeat
                ? _betDeadlineReceivedAt + _betDeadlineSeconds
                : -1f;

            // The board says when a bid is asked for; the server decides whether it gets one.
            _chosenBet = Mathf.Clamp(_chosenBet <= 0 ? _minBet : _chosenBet, _minBet, MaxAffordableBet);
        }

        private float BetSecondsLeft
        {
            get
            {
                // Counts from when the request arrived, not from when the event is shown, so a
                // delayed presentation shortens the visible time. The result never goes below
                // zero.
                return _betEndsAt < 0f ? 0f : Mathf.Max(0f, _betEndsAt - Time.time);
            }
        }

        // The room caps what may be bid; the server asks the account again, because the
        // bankroll here left the server at the end of the last round
        private int MaxAffordableBet
        {
            get
            {
                // Example: limits 10 to 500 with a bankroll of 300 cap the choice at 300. With a
                // bankroll of 800, the room's 500 wins.
                return Mathf.Min(_maxBet, _round.GetBankroll(LocalSeatIndex));
            }
        }

        private void ArmCountdown(int seatIndex)
        {
            // Example: 15 seconds received at Time.time 100 ends at 115. At 108.4, SecondsLeft is
            // 6.6, which the F0 format shows as 7.
            _turnEndsAt = seatIndex == _deadlineSeat
                ? _deadlineReceivedAt + _deadlineSeconds
                : -1f;
        }

        private float SecondsLeft
        {
            get
            {
                return _turnEndsAt < 0f ? 0f : Mathf.Max(0f, _turnEndsAt - Time.time);
            }
        }

        private void UpdateStatus(RoundEvent e)
        {
            // Seat index -1 stands for the dealer.
            string who = e.SeatIndex == -1 ? "дилер" : $"место {e.SeatIndex}";

            switch (e.Type)
            {
                case RoundEventType.RoundStarted:
                    _status = "Новая раздача";
                    break;

                case RoundEventType.BetRequested:
                    ArmBetCountdown(e.SeatIndex);
                    // The countdown is armed for whichever seat the event names; only the headline
                    // text singles out the local seat.
                    _status = e.SeatIndex == LocalSeatIndex ? "ТВОЯ СТАВКА" : "ставит " + who;
                    break;
                case RoundEventType.BetPlaced:
                    _betEndsAt = -1f;
                    _status = $"{who} ставит {e.Amount}";
                    break;

                case RoundEventType.CardDealt:
                    // An event without a card is reported as the dealer's face-down card, whatever
                    // its seat.
                    _status = e.HasCard ? who + " получает карту" : "дилер берёт закрытую карту";
                    break;

                case RoundEventType.TurnStarted:
                    ArmCountdown(e.SeatIndex);
                    _status = e.SeatIndex == LocalSeatIndex ? "ТВОЙ ХОД" : "думает " + who;
                    break;
                case RoundEventType.PlayerActed:
                    // Any chosen action stops the turn countdown; the label names the action.
                    _turnEndsAt = -1f;
                    // Any action other than the four listed, Hit included, is labelled as taking a
                    // card.
                    _status = who + ": " + (e.Action switch
                    {
                        PlayerAction.Stand => "пас",
                        PlayerAction.Double => "дабл",
                        PlayerAction.Split => "сплит",
                        PlayerAction.Surrender => "сдаётся",
                        _ => "ещё карту",
                    });
                    break;

                case RoundEventType.HoleCardRevealed:
                    _status = "дилер вскрывает закрытую карту";
                    break;
                case RoundEventType.HandSettled:
                    _status = $"{who}: {e.Outcome}";
                    break;
                case RoundEventType.RoundEnded:
                    // Only the turn countdown is cleared here. A bid countdown is cleared by
                    // BetPlaced or replaced by the next BetRequested.
                    _turnEndsAt = -1f;
                    _status = "Раздача окончена, скоро следующая";
                    break;
            }
        }

        private void OnGUI()
        {
            if (!IsOurTable())
            {
                return;
            }

            ApplyFont();

            // The panel fills the screen height minus 10-pixel margins. The sections below stack
            // top to bottom, and each one decides for itself whether to draw.
            GUILayout.BeginArea(new Rect(Screen.width - PanelWidth - 10f, 10f, PanelWidth, Screen.height - 20f), GUI.skin.box);

            GUILayout.Label($"<b>{_status}</b>", RichLabel());
            GUILayout.Space(6f);
            DrawDealer();
            GUILayout.Space(6f);
            DrawSeats();
            GUILayout.Space(6f);
            DrawViewHint();
            DrawStartButton();
            GUILayout.Space(6f);
            DrawBetting();
            GUILayout.Space(6f);
            DrawInsurance();
            GUILayout.Space(6f);
            DrawActions();

            GUILayout.EndArea();
        }

        /// <summary>
        /// The object is shared by a listen-server that fans the same round to every desk, and might
        /// one day be observed from the lobby; a world-space board belongs to one table, so the
        /// observer check keeps the panel off the others.
        /// </summary>
        private bool IsOurTable()
        {
            // Until the client side is initialized there is no local connection to test.
            if (_round == null || !_round.IsClientInitialized)
            {
                return false;
            }

            // A pure client always draws. On a host, the panel shows only if the local connection
            // is among this object's observers.
            return _round.IsClientOnlyInitialized || _round.Observers.Contains(_round.LocalConnection);
        }

        private void DrawDealer()
        {
            // Face-down dealer cards are counted but not shown. The visible total is printed only
            // when at least one face-up card exists.
            string hidden = _state.HiddenDealerCards > 0 ? $" + {_state.HiddenDealerCards} закрытых" : string.Empty;
            GUILayout.Label("<b>ДИЛЕР</b>: " + DescribeCards(_state.DealerCards) + hidden, RichLabel());

            if (_state.DealerCards.Count > 0)
            {
                GUILayout.Label($"видимая сумма: {_state.GetVisibleDealerTotal()}");
            }
        }

        private void DrawSeats()
        {
            for (int seatIndex = 0; seatIndex < _table.SeatCount; seatIndex++)
            {
                DrawSeat(seatIndex);
            }
        }

        private void DrawSeat(int seatIndex)
        {
            SeatSlot slot = _table.GetSlot(seatIndex);
            bool isMine = seatIndex == LocalSeatIndex;

            GUILayout.BeginHorizontal();

            GUILayout.Label(
                $"{seatIndex}: {DescribeOccupancy(slot, isMine)}",
                GUILayout.Width(150f));

            GUILayout.Label(DescribeSeatHands(seatIndex), GUILayout.Width(190f));

            // Because of the && chain, the sit button is only created when the seat is free and
            // the local player has no seat. Otherwise the stand-up button appears on the local
            // seat only.
            if (slot.IsAvailable && LocalSeatIndex < 0 && GUILayout.Button("сесть", GUILayout.Width(60f)))
            {
                _table.RequestSitDown(seatIndex);
            }
            else if (isMine && GUILayout.Button("встать", GUILayout.Width(60f)))
            {
                _table.RequestStandUp();
            }

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Seated players get a first-person view on F, and Esc releases the cursor so these
        /// buttons can be reached.
        /// </summary>
        private void DrawViewHint()
        {
            if (LocalSeatIndex < 0)
            {
                return;
            }

            GUILayout.Label("<b>F</b> - вид от первого лица, <b>Esc</b> - вернуть курсор панели", RichLabel());
        }

        /// <summary>
        /// The button is greyed out rather than hidden, so the absence reads as a wait instead of a
        /// missing button.
        /// </summary>
        private void DrawStartButton()
        {
            bool anybodySeated = IsAnybodySeated();
            // GUI.enabled greys out every control drawn after it, so it is set back to true below
            // before the later sections.
            GUI.enabled = !_state.IsRoundRunning && anybodySeated;

            if (GUILayout.Button(DescribeStartButton(anybodySeated), GUILayout.Height(40f)))
            {
                _round.RequestStartRound();
            }

            GUI.enabled = true;
        }

        private string DescribeStartButton(bool anybodySeated)
        {
            if (_state.IsRoundRunning)
            {
                return "РАЗДАЧА ИДЁТ";
            }
            return anybodySeated ? "НАЧАТЬ РАЗДАЧУ" : "ЗА СТОЛОМ НИКОГО";
        }

        private bool IsAnybodySeated()
        {
            for (int seatIndex = 0; seatIndex < _table.SeatCount; seatIndex++)
            {
                // Bot seats count as occupied, so a table with only bots can still start a round.
                if (_table.GetSlot(seatIndex).Occupancy != SeatOccupancy.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        private void DrawBetting()
        {
            int myIndex = LocalSeatIndex;
            if (myIndex < 0)
            {
                return;
            }

            // The bankroll comes from the round and the bet in play from the state. A seat with no
            // bet entry shows a dash.
            GUILayout.Label(
                $"<b>Счёт:</b> {_round.GetBankroll(myIndex)}   <b>ставка в игре:</b> "
                    + (_state.Bets.TryGetValue(myIndex, out int bet) ? bet.ToString() : "-"),
                RichLabel());

            // Bet controls appear only while the state is waiting on this seat's bid.
            if (_state.AwaitingBetSeatIndex != myIndex)
            {
                return;
            }

            GUILayout.Label($"<b>>>> ТВОЯ СТАВКА: {_chosenBet} - {BetSecondsLeft:F0} с <<<</b>", RichLabel());
            DrawBetSizeButtons();
            DrawBetSubmitButtons();
        }

        private void DrawBetSizeButtons()
        {
            GUILayout.BeginHorizontal();

            for (int i = 0; i < BetSteps.Length; i++)
            {
                if (GUILayout.Button($"+{BetSteps[i]}"))
                {
                    // Example with limits 10 to 500 and a bankroll of 60: from 10, +25 gives 35,
                    // then +100 gives 135, which is clamped to 60.
                    _chosenBet = Mathf.Clamp(_chosenBet + BetSteps[i], _minBet, MaxAffordableBet);
                }
            }

            if (GUILayout.Button("сброс"))
            {
                _chosenBet = Mathf.Clamp(_minBet, _minBet, MaxAffordableBet);
            }

            GUILayout.EndHorizontal();
        }

        private void DrawBetSubmitButtons()
        {
            GUILayout.BeginHorizontal();

            if (GUILayout.Button($"СТАВИТЬ {_chosenBet}", GUILayout.Height(34f)))
            {
                // The buttons stay until AwaitingBetSeatIndex no longer names this seat.
                _round.SubmitBet(_chosenBet);
            }

            if (GUILayout.Button("ПРОПУСТИТЬ", GUILayout.Height(34f)))
            {
                _round.SkipRound();
            }

            GUILayout.EndHorizontal();
        }

        private void DrawInsurance()
        {
            int myIndex = LocalSeatIndex;
            // Only the seat the state marks as awaiting insurance is asked.
            if (myIndex < 0 || _state.AwaitingInsuranceSeatIndex != myIndex)
            {
                return;
            }

            GUILayout.Label("<b>У дилера туз. Берёшь страховку за половину ставки?</b>", RichLabel());

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("СТРАХОВКА", GUILayout.Height(34f)))
            {
                _round.SubmitInsurance(true);
            }

            if (GUILayout.Button("БЕЗ СТРАХОВКИ", GUILayout.Height(34f)))
            {
                _round.SubmitInsurance(false);
            }

            GUILayout.EndHorizontal();
        }

        private void DrawActions()
        {
            int myIndex = LocalSeatIndex;
            if (myIndex < 0)
            {
                GUILayout.Label("Сядь за место, чтобы играть.");
                return;
            }

            // All five buttons are drawn for a seated player. Each one is enabled only during the
            // local turn and only when its bit is set in the mask.
            bool myTurn = _state.ActiveSeatIndex == myIndex;
            GUILayout.Label(myTurn ? $"<b>>>> ТВОЙ ХОД - {SecondsLeft:F0} с <<<</b>" : "Ход не твой, жди.", RichLabel());

            GUILayout.BeginHorizontal();
            DrawActionButton("ЕЩЁ", PlayerAction.Hit, myTurn);
            DrawActionButton("ПАС", PlayerAction.Stand, myTurn);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            DrawActionButton("ДАБЛ", PlayerAction.Double, myTurn);
            DrawActionButton("СПЛИТ", PlayerAction.Split, myTurn);
            DrawActionButton("СДАТЬСЯ", PlayerAction.Surrender, myTurn);
            GUILayout.EndHorizontal();
        }

        private void DrawActionButton(string caption, PlayerAction action, bool myTurn)
        {
            GUI.enabled = myTurn && IsAllowed(action);

            if (GUILayout.Button(caption, GUILayout.Height(38f)))
            {
                _round.SubmitAction(action);
            }

            GUI.enabled = true;
        }

        private static string DescribeOccupancy(SeatSlot slot, bool isMine)
        {
            switch (slot.Occupancy)
            {
                case SeatOccupancy.Player:
                    return (isMine ? "ТЫ, " : "") + DescribePlayer(slot);
                case SeatOccupancy.Bot:
                    return "бот";
                default:
                    return "свободно";
            }
        }

        private static string DescribePlayer(SeatSlot slot)
        {
            // Falls back to the client id when the name is null or empty.
            return string.IsNullOrEmpty(slot.OwnerName) ? $"игрок {slot.OwnerClientId}" : slot.OwnerName;
        }

        private string DescribeSeatHands(int seatIndex)
        {
            int handCount = _state.GetHandCount(seatIndex);
            if (handCount == 0)
            {
                return "-";
            }

            string result = string.Empty;
            for (int handIndex = 0; handIndex < handCount; handIndex++)
            {
                IReadOnlyList<Card> cards = _state.GetHandCards(seatIndex, handIndex);
                HandOutcome outcome = _state.GetOutcome(seatIndex, handIndex);
                // The outcome is appended in brackets only once decided. A split seat lists each
                // hand as its cards, its best value and any bracketed outcome, each followed by a
                // space.
                string marker = outcome == HandOutcome.Undecided ? string.Empty : $" [{outcome}]";

                result += $"{DescribeCards(cards)} = {HandValue.GetBestValue(cards)}{marker} ";
            }

            return result;
        }

        /// <summary>A suit is a glyph; if the font lacks it the panel draws a box per card without warning.</summary>
        private static string DescribeCards(IReadOnlyList<Card> cards)
        {
            if (cards.Count == 0)
            {
                return "-";
            }

            string result = string.Empty;
            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                // Each card is its rank text plus its suit glyph; the trailing space is trimmed
                // below.
                result += DescribeRank(cards[cardIndex].Rank) + DescribeSuit(cards[cardIndex].Suit) + " ";
            }

            return result.TrimEnd();
        }

        private static string DescribeRank(Rank rank)
        {
            switch (rank)
            {
                case Rank.Ace: return "T";
                case Rank.Jack: return "B";
                case Rank.Queen: return "D";
                case Rank.King: return "K";
                // Ace and face cards get single letters; any other rank prints its enum's integer
                // value.
                default: return ((int)rank).ToString();
            }
        }

        private static string DescribeSuit(Suit suit)
        {
            switch (suit)
            {
                case Suit.Spades: return "♠";
                case Suit.Clubs: return "♣";
                case Suit.Diamonds: return "♦";
                // Any suit not listed falls through to the hearts glyph.
                default: return "♥";
            }
        }

        private void ApplyFont()
        {
            if (_font == null)
            {
                Debug.LogError("TableDebugHud: шрифт не задан, кириллица и масти в браузере не покажутся.", this);
                return;
            }

            // The font is set on the current GUI.skin, not on a private style.
            GUI.skin.font = _font;
        }

        private static GUIStyle RichLabel()
        {
            // Builds a new style on each call, copied from the current label style, so tags such
            // as <b> render instead of showing as text.
            return new GUIStyle(GUI.skin.label) { richText = true };
        }

        private int LocalSeatIndex
        {
            // A negative value means the local player has no seat; the draw sections check for
            // values below zero.
            get { return _table.LocalSeatIndex; }
        }
    }
}
