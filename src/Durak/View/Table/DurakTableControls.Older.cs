using System;
using Durak.Core.Bouts;
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.Cards;
using Platform.Core.Seats;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Durak.View.Table
{
    /// <summary>
    /// The table's screen interface: a badge with the trump and the deck size, and a bottom bar with
    /// the turn, a countdown, a hint and the buttons of the current phase, or the seat picker for a
    /// player who is not seated.
    /// </summary>
    [RequireComponent(typeof(DurakTableView), typeof(DurakCardPresenter), typeof(DurakLookMode))]
    public sealed class DurakTableControls : MonoBehaviour
    {
        private const float BarWidth = 560;
        private const float BarHeight = 96;
        private const float BadgeWidth = 320;
        // The lobby strip down the screen's left edge; clicks over it are left to its own buttons.
        private const float LobbyStripWidth = 340;

        private static readonly string[] SitLabels = { "Место 0", "Место 1", "Место 2", "Место 3", "Место 4", "Место 5" };

        [Tooltip("Шрифт панели: во встроенном нет кириллицы.")]
        [SerializeField] private Font _font;

        private DurakTableView _table;
        private DurakCardPresenter _cards;
        private IDurakTableSource _source;
        private IDurakMoves _moves;
        private ITableSeating _seating;
        private ISeatRequests _seatRequests;
        private DurakLookMode _lookMode;
        private int _selectedPair = -1;
        private Rect _barRect;
        private GUIStyle _label;
        private bool _transfer;
        private bool _wasMyTurn;
        private bool _fontReported;
        private int _shownSeconds = -1;
        private GamePhase _shownPhase;
        private string _timerLine = string.Empty;
        private string _trumpBadge = string.Empty;

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _cards = GetComponent<DurakCardPresenter>();
            _source = GetComponent<IDurakTableSource>();
            _moves = GetComponent<IDurakMoves>();
            _seating = GetComponent<ITableSeating>();
            _seatRequests = GetComponent<ISeatRequests>();
            _lookMode = GetComponent<DurakLookMode>();
        }

        private void OnEnable()
        {
            _source.ClientStateChanged += FollowTurn;
        }

        private void OnDisable()
        {
            _source.ClientStateChanged -= FollowTurn;
        }

        private void Update()
        {
            // While aiming, the click is read here and played at the aim point; cursor clicks go through OnGUI.
            if (_lookMode.IsAiming == false || Mouse.current == null || Mouse.current.leftButton.wasPressedThisFrame == false)
            {
                return;
            }
            Camera view = Camera.main;
            if (view != null && _source.ClientState != null)
            {
                TryPlayAt(view, DurakLookMode.AimPoint);
            }
        }

        private void OnGUI()
        {
            Camera view = Camera.main;
            if (_source.ClientState == null || view == null)
            {
                return;
            }
            ApplyStyle();
            GUI.Label(new Rect((Screen.width - BadgeWidth) / 2, 8, BadgeWidth, 30), _trumpBadge, GUI.skin.box);

            // A viewer outside the current seat range counts as not seated, so the seat picker
            // shows rather than the turn bar.
            bool seated = _table.Viewer != DurakTableLayout.NoViewer;
            // When seated, the bar sits 8 pixels in from the screen's right edge; a spectator's
            // picker is centred instead.
            float width = seated ? Screen.width - BarWidth - 8 : (Screen.width - BarWidth) / 2;
            _barRect = new Rect(width, Screen.height - BarHeight - 8, BarWidth, BarHeight);
            GUILayout.BeginArea(_barRect, GUI.skin.box);
            if (seated == false)
            {
                DrawSeatPicker();
            }
            else
            {
                DrawTurnBar();
            }
            GUILayout.EndArea();

            // The marker, the click and the hover come after the bar's area is closed, because
            // they draw and read input in whole-screen coordinates.
            DrawPairMarker(view);
            HandleClick(view);
            HoverOwnCard(view, seated);
        }

        /// <summary>Highlights the own card under the cursor or the aim point, once per repaint.</summary>
        private void HoverOwnCard(Camera view, bool seated)
        {
            Event input = Event.current;
            if (input.type != EventType.Repaint)
            {
                return;
            }
            if (seated == false)
            {
                _cards.ClearOwnHover();
                return;
            }
            // IMGUI's mouse Y grows downward; flipping it gives the bottom-up screen point that
            // the card picking expects, the same space as the aim point.
            Vector2 point = _lookMode.IsAiming ? DurakLookMode.AimPoint : new Vector2(input.mousePosition.x, Screen.height - input.mousePosition.y);
            _cards.HoverOwnCard(view, point);
        }

        private void DrawSeatPicker()
        {
            GUILayout.Label("Вы смотрите партию. Сядьте за стол, чтобы играть:", _label);
            GUILayout.BeginHorizontal();
            // Seats past the six labels get no button, even if the table reports more seats.
            for (int seat = 0; seat < _table.SeatCount && seat < SitLabels.Length; seat++)
            {
                // A seat counts as free here whenever it is not Taken, so any other occupancy
                // state still gets a button.
                if (_seating.GetOccupancy(seat) != SeatOccupancy.Taken && GUILayout.Button(SitLabels[seat]))
                {
                    _seatRequests.RequestSitDown(seat);
                }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>The turn line, the hint, the buttons of the current phase and the way to stand up.</summary>
        private void DrawTurnBar()
        {
            GUILayout.Label(_moves.IsMyTurn ? TimerLine() : "Ходит другой игрок.", _label);
            GUILayout.Label(_moves.LastMoveRejected ? "Так ходить нельзя — выберите другую карту." : Hint(), _label);
            GUILayout.BeginHorizontal();
            // Take and the transfer toggle exist only while defending, and Pass only while
            // throwing; attacking has no button besides standing up.
            if (_moves.IsMyTurn && _moves.MyTurnPhase == GamePhase.Defending)
            {
                Submit(GUILayout.Button("Беру"), DurakDecision.Take());
                // Shown as a button that stays pressed; it switches the next own-card click from
                // beating the marked pair to transferring.
                _transfer = GUILayout.Toggle(_transfer, "Перевести картой", GUI.skin.button);
            }
            else if (_moves.IsMyTurn && _moves.MyTurnPhase == GamePhase.Throwing)
            {
                Submit(GUILayout.Button("Пас"), DurakDecision.Pass());
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Встать", GUILayout.Width(90)))
            {
                _seatRequests.RequestStandUp();
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>Points at the pair the defense will beat.</summary>
        private void DrawPairMarker(Camera view)
        {
            // While transferring no pair is beaten, so the marker is hidden.
            if (_moves.IsMyTurn == false || _moves.MyTurnPhase != GamePhase.Defending || _transfer)
            {
                return;
            }
            // The table may have shrunk since the selection was made; an index outside the current
            // pairs draws nothing.
            if (_selectedPair < 0 || _selectedPair >= _cards.PairCount)
            {
                return;
            }
            // Lifted 5 cm above the pair so the arrow sits above the cards, not inside them.
            Vector3 above = _cards.PairPosition(_selectedPair) + Vector3.up * 0.05f;
            Vector3 screen = view.WorldToScreenPoint(above);
            // WorldToScreenPoint gives a bottom-up Y, so it is flipped, and the 30×30 label is
            // centred on X and raised 40 pixels above the point.
            GUI.Label(new Rect(screen.x - 15, Screen.height - screen.y - 40, 30, 30), "▼", _label);
        }

        /// <summary>A cursor click plays the card under it; a click elsewhere on the table, in look mode, recaptures the view.</summary>
        private void HandleClick(Camera view)
        {
            Event input = Event.current;
            // While aiming, Update plays the click, so handling it here as well would submit it
            // twice.
            if (input.type != EventType.MouseDown || input.button != 0 || _lookMode.IsAiming)
            {
                return;
            }
            if (TryPlayAt(view, new Vector2(input.mousePosition.x, Screen.height - input.mousePosition.y)))
            {
                // Consuming the event keeps the same click from also recapturing the view or
                // reaching a button.
                input.Use();
                return;
            }
            // Clicks over the lobby strip or the bar belong to their buttons.
            if (_lookMode.IsOn && input.mousePosition.x > LobbyStripWidth && _barRect.Contains(input.mousePosition) == false)
            {
                _lookMode.Recapture();
                input.Use();
            }
        }

        /// <summary>
        /// Acts on the pick: while defending, a pair that is not yet beaten becomes the selected one;
        /// an own card becomes the move of the current phase. False when the pick meant nothing.
        /// </summary>
        private bool TryPlayAt(Camera view, Vector2 point)
        {
            // No pick is taken while cards are still animating, so a click cannot act on cards
            // that are still moving.
            if (_moves.IsMyTurn == false || _cards.IsIdle == false)
            {
                return false;
            }
            // The pair test goes first: while defending, a click that lands on an open pair
            // selects it rather than playing a card.
            if (_moves.MyTurnPhase == GamePhase.Defending && _cards.TryPickPair(view, point, out int pair)
                && _source.ClientState.Table[pair].IsBeaten == false)
            {
                _selectedPair = pair;
                // Choosing a pair to beat means beating, so transfer mode is turned off.
                _transfer = false;
                return true;
            }
            if (_cards.TryPickOwnCard(view, point, out Card card)
                && DurakMoveChoice.TryForCard(
                    _moves.MyTurnPhase, card, _selectedPair, _transfer, out DurakDecision decision))
            {
                _moves.Submit(decision);
                return true;
            }
            return false;
        }

        /// <summary>The trump badge's wording, apart so it is checked without a client.</summary>
        public static string TrumpBadge(Card? bottomCard, int deckRemaining)
        {
            string trump = bottomCard.HasValue ? "Козырь: " + SuitWord(bottomCard.Value.Suit) : "Без козыря";
            return $"{trump} · в колоде {deckRemaining}";
        }

        private static string SuitWord(Suit suit)
        {
            // Any suit outside these four throws, so the badge never shows a made-up suit.
            switch (suit)
            {
                case Suit.Spades: return "♠ пики";
                case Suit.Clubs: return "♣ трефы";
                case Suit.Diamonds: return "♦ бубны";
                case Suit.Hearts: return "♥ черви";
                default: throw new ArgumentOutOfRangeException(nameof(suit), suit, "Неизвестная масть.");
            }
        }

        /// <summary>
        /// Refreshes the trump badge, drops the transfer toggle when a turn begins, and keeps the
        /// defense selection on a pair that still needs its beat.
        /// </summary>
        private void FollowTurn()
        {
            DurakClientState state = _source.ClientState;
            if (state == null)
            {
                return;
            }
            _trumpBadge = TrumpBadge(state.BottomCard, state.DeckRemaining);

            // Only the change from not-my-turn to my-turn resets the toggle; state updates during
            // the same turn keep it.
            if (_moves.IsMyTurn && _wasMyTurn == false)
            {
                _transfer = false;   // a transfer belongs to one defense, not to the next one
            }
            // The selection moves only when it is out of range or already beaten, so a chosen open
            // pair survives updates.
            if (_selectedPair < 0 || _selectedPair >= state.Table.Count || state.Table[_selectedPair].IsBeaten)
            {
                _selectedPair = DurakMoveChoice.FirstOpenPair(state.Table);
            }
            // Kept after the checks so the next call can tell that a new turn has begun.
            _wasMyTurn = _moves.IsMyTurn;
        }

        private void Submit(bool pressed, DurakDecision decision)
        {
            if (pressed)
            {
                _moves.Submit(decision);
            }
        }

        private string Hint()
        {
            if (_moves.IsMyTurn == false)
            {
                return LookHint();
            }
            bool aim = _lookMode.IsAiming;
            switch (_moves.MyTurnPhase)
            {
                case GamePhase.Attacking: return aim ? "Наведите точку на карту и кликните, чтобы сходить." : "Кликните карту, чтобы сходить.";
                case GamePhase.Defending: return DefenseHint(aim);
                case GamePhase.Throwing: return aim ? "Наведите точку на карту и кликните, чтобы подкинуть." : "Кликните карту, чтобы подкинуть, или «Пас».";
                default: return string.Empty;
            }
        }

        private string DefenseHint(bool aim)
        {
            if (_transfer)
            {
                return aim ? "Наведите точку на карту того же достоинства и кликните." : "Кликните карту того же достоинства, чтобы перевести.";
            }
            return aim ? "Наведите точку на карту и кликните, чтобы побить ▼." : "Кликните свою карту, чтобы побить отмеченную ▼.";
        }

        private string LookHint()
        {
            if (_lookMode.IsOn == false)
            {
                return "F — смотреть";
            }
            return _lookMode.IsAiming ? "Esc — курсор, F — выйти" : "Клик по столу — смотреть, F — выйти";
        }

        private string TimerLine()
        {
            // The line is rebuilt only when the displayed second or the phase changes.
            int seconds = Mathf.Max(0, Mathf.CeilToInt((float)(_moves.MyTurnEndsAt - Time.unscaledTimeAsDouble)));
            if (seconds != _shownSeconds || _moves.MyTurnPhase != _shownPhase)
            {
                _shownSeconds = seconds;
                _shownPhase = _moves.MyTurnPhase;
                // Bold needs the rich-text label style built in ApplyStyle.
                _timerLine = $"<b>Ваш ход — {PhaseWord(_moves.MyTurnPhase)}: {seconds} с</b>";
            }
            return _timerLine;
        }

        private static string PhaseWord(GamePhase phase)
        {
            switch (phase)
            {
                case GamePhase.Attacking: return "ходите";
                case GamePhase.Defending: return "отбивайтесь";
                case GamePhase.Throwing: return "подкидывайте";
                default: return phase.ToString();
            }
        }

        private void ApplyStyle()
        {
            // Set on every OnGUI call because GUI.skin is shared, and other code may change its
            // font.
            if (_font != null)
            {
                GUI.skin.font = _font;
            }
            else if (_fontReported == false)
            {
                // Reported once rather than on every frame.
                _fontReported = true;
                Debug.LogError("DurakTableControls: шрифт не задан, кириллица в браузере не покажется.", this);
            }
            if (_label == null)
            {
                // Built lazily because GUI.skin can only be read inside OnGUI.
                _label = new GUIStyle(GUI.skin.label) { richText = true, alignment = TextAnchor.MiddleCenter };
            }
        }
    }
}
