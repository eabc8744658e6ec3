/*
 * Draws an IMGUI debug panel in the top-right corner with the seats, the pairs on the table, the
 * local hand and the turn buttons, and sends the chosen moves to the table component as decisions.
 * Display strings are rebuilt in Rebuild only when the feed reports a new client state or the seat
 * component reports a seat change. OnGUI only lays out those cached strings each frame. A card
 * click becomes an attack, throw-in, defence or transfer depending on the phase of the local turn,
 * the selected pair and the transfer toggle.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Bouts;
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.Cards;
using Platform.Core.Seats;
using Platform.Net.Seats;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Durak.Net.Table
{
    /// <summary>
    /// Отладочная панель стола: места, пары на столе, своя рука и кнопки хода.
    /// Строки пересобираются, когда меняется состояние партии или места, а
    /// не каждый кадр.
    /// </summary>
    [RequireComponent(typeof(DurakTableFeed),
        typeof(DurakTable),
        typeof(TableNetwork))]
    public sealed class DurakTableHud : MonoBehaviour
    {
        /// <summary>
        /// Panel width in pixels, used by OnGUI to anchor the area to the right edge of the screen.
        /// </summary>
        const float PanelWidth = 360f;
        /// <summary>
        /// Hand buttons per row: a 14-card hand is drawn as rows of 6, 6 and 2.
        /// </summary>
        const int CardsPerRow  = 6;

        [Tooltip("Клавиша, открывающая и закрывающая отладочную панель.")]
        [SerializeField] Key _toggleKey = Key.F2;

        [Tooltip("Видна ли панель сразу.")]
        [SerializeField] bool _visible;

        [Tooltip("Шрифт панели: во встроенном нет ни кириллицы, ни мастей.")]
        [SerializeField] Font _font;

        DurakTableFeed _feed;
        DurakTable _table;
        TableNetwork _seats;

        GUIStyle _richLabel;
        /// <summary>
        /// Kept across frames so the transfer toggle holds its state while defending; PlayCard
        /// reads it to choose between transfer and defence.
        /// </summary>
        bool _transferMode;

        string _header = string.Empty;
        readonly List<string> _seatLines  = new List<string>();
        readonly List<string> _pairLabels = new List<string>();
        readonly List<string> _handLabels = new List<string>();
        /// <summary>
        /// Index of the open pair the next defence card targets, or -1 when there is none.
        /// RebuildPairs resets and reselects it, and clicking a pair in DrawTable changes it.
        /// </summary>
        int _selectedPair = -1;
        /// <summary>
        /// Last whole second rendered by TimerLine; it starts at -1 so the first call always builds
        /// the string.
        /// </summary>
        int _shownSeconds = -1;
        GamePhase _shownPhase;
        string _timerLine = string.Empty;

        void Awake()
        {
            _feed   = GetComponent<DurakTableFeed>();
            _table  = GetComponent<DurakTable>();
            _seats  = GetComponent<TableNetwork>();

            // Any change to the game state or to the seats refreshes the cached strings; OnDestroy
            // removes both handlers again.
            _feed.ClientStateChanged  += Rebuild;
            _seats.SeatsChanged       += Rebuild;
        }

        void OnDestroy()
        {
            _feed.ClientStateChanged  -= Rebuild;
            _seats.SeatsChanged       -= Rebuild;
        }

        void Update()
        {
            // Keyboard.current is null when no keyboard is present, so it is checked before
            // indexing.
            if (Keyboard.current != null &&
                Keyboard.current[_toggleKey].wasPressedThisFrame)
                _visible = !_visible;
        }

        void OnGUI()
        {
            // The panel draws only on an initialized client that, if it is also the server,
            // observes this table.
            if (!_visible || !IsOurTable()) return;
            // Runs before layout because the font set on the shared GUI.skin applies to every
            // control drawn after it.
            ApplyFont();

            // On a 1920×1080 screen the area starts at x = 1920 − 360 − 10 = 1550, y = 10, and is
            // 1080 − 20 = 1060 px tall.
            var area = new Rect(Screen.width - PanelWidth - 10f, 10f, PanelWidth, Screen.height - 20f);
            GUILayout.BeginArea(area, GUI.skin.box);
            DrawContent();
            GUILayout.EndArea();
        }

        void DrawContent()
        {
            // Before the first state arrives Rebuild has filled nothing, so the panel shows only
            // the waiting line.
            if (_feed.ClientState == null)
            {
                GUILayout.Label("Ждём начала партии…");
                return;
            }

            GUILayout.Label(_header, RichLabel());
            GUILayout.Space(6f);
            DrawSeats();
            GUILayout.Space(6f);
            DrawTable();
            GUILayout.Space(6f);
            DrawHand();
            GUILayout.Space(6f);
            DrawActions();
        }

        bool IsOurTable()
        {
            if (!_feed.IsClientInitialized) return false;
            // A pure client counts any feed it has. A host, which also runs the server, counts
            // only a feed whose observers include its own local connection.
            return _feed.IsClientOnlyInitialized ||
                   _feed.Observers.Contains(_feed.LocalConnection);
        }

        void DrawSeats()
        {
            // A negative value means the local client has no seat. In that case every seat not
            // held by a player offers Sit, and once seated only the client's own seat offers
            // Stand.
            var localSeat = _seats.LocalSeatIndex;
            for (var seat = 0; seat < _seatLines.Count; seat++)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(_seatLines[seat], RichLabel());

                // The && short-circuits, so a Sit button is drawn only for a qualifying seat;
                // GUILayout.Button returns true in the frame it is clicked.
                if (localSeat < 0 && _seats.GetOccupancy(seat) != SeatOccupancy.Player &&
                    GUILayout.Button("Сесть", GUILayout.Width(70f)))
                    _seats.RequestSitDown(seat);
                else if (seat == localSeat && GUILayout.Button("Встать", GUILayout.Width(70f)))
                    _seats.RequestStandUp();

                GUILayout.EndHorizontal();
            }
        }

        void DrawTable()
        {
            GUILayout.Label(_pairLabels.Count == 0 ? "Стол пуст" : "Стол:");

            // Pairs are clickable only while the local player is defending, and only unbeaten
            // ones; the rest are drawn through DrawLabel, which never reports a click.
            var defending = _feed.IsMyTurn && _feed.MyTurnPhase == GamePhase.Defense;
            for (var pair = 0; pair < _pairLabels.Count; pair++)
            {
                var open  = !_feed.ClientState.Table[pair].IsBeaten;
                var label = (pair == _selectedPair && defending ? "▶ " : "   ") + _pairLabels[pair];

                // A click on an open pair makes it the target of the next defence card and moves
                // the ▶ marker there.
                if (defending && open ? GUILayout.Button(label) : DrawLabel(label))
                    _selectedPair = pair;
            }
        }

        void DrawHand()
        {
            // A player without a seat has no hand to play, so the section ends with a hint.
            if (_seats.LocalSeatIndex < 0)
            {
                GUILayout.Label("Сядьте на место бота, чтобы играть.");
                return;
            }

            var hand = _feed.ClientState.Hand;
            GUILayout.Label("Ваши карты:");
            // row steps by CardsPerRow, and the inner loop stops at the hand's end, so the last
            // row can be shorter.
            for (var row = 0; row < hand.Count; row += CardsPerRow)
            {
                GUILayout.BeginHorizontal();
                for (var i = row; i < hand.Count && i < row + CardsPerRow; i++)
                {
                    // _handLabels was built in Rebuild from the same Hand, so label i names card
                    // hand[i]. Buttons stay clickable off-turn, but a click plays only on the
                    // local turn.
                    if (GUILayout.Button(_handLabels[i], GUILayout.Width(50f)) && _feed.IsMyTurn)
                        PlayCard(hand[i]);
                }
                GUILayout.EndHorizontal();
            }
        }

        void DrawActions()
        {
            if (!_feed.IsMyTurn)
            {
                // A player without a seat gets an empty line and a seated player gets a waiting
                // message.
                GUILayout.Label(_seats.LocalSeatIndex >= 0 ? "Ходит другой игрок." : string.Empty);
                return;
            }

            GUILayout.Label(TimerLine(), RichLabel());

            if (_feed.MyTurnPhase == GamePhase.Defense)
            {
                // The toggle changes only what the next card click does, while the Take button
                // sends its decision through Submit in the frame it is pressed.
                _transferMode = GUILayout.Toggle(_transferMode, "Перевести картой");
                Submit(GUILayout.Button("Беру"), DurakDecision.Take());
            }
            else if (_feed.MyTurnPhase == GamePhase.ThrowIn)
            {
                Submit(GUILayout.Button("Пас"), DurakDecision.Pass());
            }

            // The hint stays under the buttons for as long as the feed keeps LastMoveRejected set.
            if (_feed.LastMoveRejected)
                GUILayout.Label("Так ходить нельзя — выберите другую карту.");
        }

        void PlayCard(Card card)
        {
            switch (_feed.MyTurnPhase)
            {
                case GamePhase.Attack:
                    // Attack and throw-in send the clicked card on its own.
                    Submit(true, DurakDecision.Attack(new[] { card }));
                    return;
                case GamePhase.ThrowIn:
                    Submit(true, DurakDecision.ThrowIn(new[] { card }));
                    return;
                case GamePhase.Defense:
                    // In defence a card is sent only if transfer mode is on or an open pair is
                    // selected; with neither, pressed is false and the click does nothing. With
                    // transfer on, the selected pair is ignored.
                    Submit(_transferMode || _selectedPair >= 0,
                        _transferMode
                            ? DurakDecision.Transfer(new[] { card })
                            : DurakDecision.Defend(_selectedPair, card));
                    return;
            }
        }

        void Submit(bool pressed, DurakDecision decision)
        {
            // Takes a button result directly, so drawing a button and sending its decision fit in
            // one call.
            if (pressed) _table.SubmitDecision(decision);
        }

        string TimerLine()
        {
            // Example: 4.2 s left rounds up to 5. A deadline already past gives a negative value,
            // which Max clamps to 0.
            var seconds = Mathf.Max(0,
                Mathf.CeilToInt((float)(_feed.MyTurnEndsAt - Time.unscaledTimeAsDouble)));
            // The string is formatted again only when the whole-second value or the phase changes;
            // other frames reuse it.
            if (seconds != _shownSeconds || _feed.MyTurnPhase != _shownPhase)
            {
                _shownSeconds = seconds;
                _shownPhase = _feed.MyTurnPhase;
                _timerLine = $"<b>Ваш ход — {PhaseText(_feed.MyTurnPhase)}: {seconds} с</b>";
            }
            return _timerLine;
        }

        void Rebuild()
        {
            var state = _feed.ClientState;
            // A seat change can arrive before any game state; then nothing is rebuilt and
            // DrawContent keeps the waiting text.
            if (state == null) return;

            _header = DescribeHeader(state);
            RebuildSeatLines(state);
            // RebuildPairs also resets the selected pair, so every new state points the defender
            // at the first open pair.
            RebuildPairs(state);

            _handLabels.Clear();
            foreach (var card in state.Hand)
                _handLabels.Add(CardText.Short(card));
        }

        string DescribeHeader(DurakClientState state)
        {
            var trump = state.BottomCard.HasValue
                ? "Козырь — под колодой: " + CardText.Short(state.BottomCard.Value)
                : "Без козыря";
            // A loser of -1 is shown as a draw; otherwise the header gives the loser's seat
            // number.
            var result = !state.IsFinished
                ? string.Empty
                : state.Loser == -1
                    ? "\n<b>Партия окончена: ничья</b>"
                    : $"\n<b>Партия окончена: дурак — место {state.Loser}</b>";

            return $"<b>Дурак — партия {_feed.ClientGameNumber}</b>\n{trump}\n" +
                   $"Колода: {state.DeckRemaining}   бито: {state.DiscardCount}{result}";
        }

        void RebuildSeatLines(DurakClientState state)
        {
            _seatLines.Clear();
            var localSeat = _seats.LocalSeatIndex;
            // ClientPlayerCount also sets how many seat rows DrawSeats lists and offers Sit and
            // Stand buttons for.
            for (var seat = 0; seat < _feed.ClientPlayerCount; seat++)
            {
                var name = SeatName(seat);
                var you  = seat == localSeat ? " <b>(вы)</b>" : string.Empty;
                _seatLines.Add($"{seat}: {name}{you} — карт {state.HandCount(seat)}{RoleOf(state, seat)}");
            }
        }

        void RebuildPairs(DurakClientState state)
        {
            _pairLabels.Clear();
            _selectedPair = -1;
            for (var i = 0; i < state.Table.Count; i++)
            {
                BoutPair pair = state.Table[i];
                _pairLabels.Add(CardText.Short(pair.Attack) + " ← " +
                                (pair.Defense.HasValue ? CardText.Short(pair.Defense.Value) : "?"));
                // Only the first unbeaten pair is chosen; if every pair is beaten the selection
                // stays -1.
                if (_selectedPair < 0 && !pair.IsBeaten)
                    _selectedPair = i;
            }
        }

        static string RoleOf(DurakClientState state, int seat)
        {
            // The out check comes first, so a seat that has left shows only that tag, even if it
            // still matches the defender or attacker.
            for (var i = 0; i < state.OutSeats.Count; i++)
                if (state.OutSeats[i] == seat) return " · вышел";

            // DefenderTook switches the defender's tag from defending to taking.
            if (seat == state.Defender)
                return state.DefenderTook ? " · берёт" : " · отбивается";

            return seat == state.Attacker ? " · ходит" : string.Empty;
        }

        string SeatName(int seat)
        {
            switch (_seats.GetOccupancy(seat))
            {
                case SeatOccupancy.Player: return PlayerName(seat);
                case SeatOccupancy.Bot:    return "бот";
                // Any other occupancy, such as a free seat, is shown as free with a bot playing.
                default:                   return "свободно — играет бот";
            }
        }

        string PlayerName(int seat)
        {
            var name = _seats.GetOccupantName(seat);
            // A null or empty name falls back to a generic player label.
            return !string.IsNullOrEmpty(name) ? name : "игрок";
        }

        static string PhaseText(GamePhase phase)
        {
            switch (phase)
            {
                case GamePhase.Attack:  return "ходите";
                case GamePhase.Defense:  return "отбивайтесь";
                case GamePhase.ThrowIn: return "подкидывайте или пас";
                // Phases without their own text show the enum name.
                default:                return phase.ToString();
            }
        }

        /// <summary>Надпись на месте кнопки: не нажимается никогда.</summary>
        bool DrawLabel(string label)
        {
            GUILayout.Label(label);
            return false;
        }

        /// <summary>
        /// Created on first use inside OnGUI, because GUI.skin is read there, and reused
        /// afterwards.
        /// </summary>
        GUIStyle RichLabel() =>
            _richLabel ??= new GUIStyle(GUI.skin.label) { richText = true };

        void ApplyFont()
        {
            // Without a font the error is logged on every OnGUI call and the built-in font stays
            // in use.
            if (_font == null)
            {
                Debug.LogError("DurakTableHud: шрифт не задан, кириллица и масти в браузере не покажутся.", this);
                return;
            }
            GUI.skin.font = _font;
        }
    }
}
