/*
 * Draws the table panel and turns pointer, keyboard and gamepad input into moves for the local
 * player. Update handles arrow and d-pad focus stepping and, while aiming, clicks at the aim
 * point. OnGUI draws the trump badge, then either the turn bar for a seated player or the seat
 * picker for a spectator, then the defended-pair marker, and finally routes clicks and hover. Both
 * input paths end in TryPlayAt and TryPlayCard, which submit a decision through IDurakMoves.
 * FollowTurn runs on every client state change and keeps the trump text, the transfer toggle and
 * the selected pair in step with the state. It also refreshes which own cards light up through the
 * CanPlay predicate that OnEnable hands to the card presenter.
 */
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
    /// Панель стола: козырь, подсказки и таймер хода, кнопки решения,
    /// выбор места для зрителя и розыгрыш карт кликом, клавишами или геймпадом.
    /// </summary>
    [RequireComponent(typeof(DurakTableView), typeof(DurakCardPresenter), typeof(DurakLookMode))]
    public sealed class DurakTableControls : MonoBehaviour
    {
        [Tooltip("Шрифт панели: во встроенном нет кириллицы.")]
        [SerializeField] private Font _font;

        private readonly DurakEmoteStrip _emoteStrip = new DurakEmoteStrip();
        private DurakTableView _table;
        private DurakCardPresenter _cards;
        private IDurakTableSource _source;
        private IDurakMoves _moves;
        private IDurakEmotes _emotes;
        private ITableSeating _seating;
        private ISeatRequests _seatRequests;
        private DurakLookMode _lookMode;
        private Rect _barRect;
        private GUIStyle _label;
        /// <summary>
        /// Index into state.Table of the pair the defender will beat; -1 means none. FollowTurn
        /// moves it to the first open pair whenever it is out of range or already beaten.
        /// </summary>
        private int _selectedPair = -1;
        /// <summary>
        /// Transfer mode: while true, only cards allowing a transfer count as playable and the pair
        /// marker is hidden.
        /// </summary>
        private bool _transfer;
        /// <summary>
        /// IsMyTurn as of the previous FollowTurn, used to detect the moment a turn starts.
        /// </summary>
        private bool _wasMyTurn;
        /// <summary>
        /// Caches the countdown text so it is rebuilt only when the whole second changes; -1 forces
        /// the first build.
        /// </summary>
        private int _shownSeconds = -1;
        private GamePhase _shownPhase;
        private string _timerLine = string.Empty;
        private string _trumpBadge = string.Empty;
        private bool _fontReported;
        /// <summary>
        /// One delegate instance, built in Awake, is handed to the presenter, so the same rule
        /// object is kept for the component's lifetime.
        /// </summary>
        private Predicate<Card> _canPlay;
        /// <summary>
        /// Set by an arrow or d-pad step; while set, hover ignores the pointer until the mouse
        /// actually moves.
        /// </summary>
        private bool _keyFocus;
        private const float BarWidth = 560f;
        private const float BarHeight = 96f;
        private const float BadgeWidth = 320f;
        private const float LobbyStripWidth = 340f;

        /// <summary>
        /// Caps the seat picker at six buttons, the same number of chairs DurakTableView creates.
        /// </summary>
        private static readonly string[] SitLabels =
        { "Место 0", "Место 1", "Место 2", "Место 3", "Место 4", "Место 5" };

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _cards = GetComponent<DurakCardPresenter>();
            _source = GetComponent<IDurakTableSource>();
            _moves = GetComponent<IDurakMoves>();
            _emotes = GetComponent<IDurakEmotes>();
            _seating = GetComponent<ITableSeating>();
            _seatRequests = GetComponent<ISeatRequests>();
            _lookMode = GetComponent<DurakLookMode>();
            // The method group is wrapped once here instead of allocating a new delegate on every
            // use.
            _canPlay = CanPlay;
        }

        private void OnEnable()
        {
            // OnEnable depends on the components fetched in Awake, so Awake must have run first.
            _source.ClientStateChanged += FollowTurn;
            _cards.SetOwnPlayableRule(_canPlay);
        }

        /// <summary>
        /// Unsubscribing stops the source from calling FollowTurn on a disabled panel.
        /// </summary>
        private void OnDisable() { _source.ClientStateChanged -= FollowTurn; }

        private void Update()
        {
            // Nothing can be played or focused until the first client state arrives.
            if (_source.ClientState == null) { return; }
            ReadFocusKeys();

            // В режиме прицела клик берётся здесь: точкой служит прицел, а не курсор.
            if (!_lookMode.IsAiming || Mouse.current == null
                                    || !Mouse.current.leftButton.wasPressedThisFrame) { return; }

            // Camera.main is null when no camera is tagged main, so the aim click is then dropped.
            var view = Camera.main;
            if (view != null) { TryPlayAt(view, DurakLookMode.AimPoint); }
        }

        /// <summary>Стрелки ведут подсветку по своей руке, Enter и пробел играют её.</summary>
        private void ReadFocusKeys()
        {
            // Spectators have no hand. A focused IMGUI control (keyboardControl not 0) keeps its
            // keys, so arrows and Enter are not taken from it.
            if (_table.Viewer == DurakTableLayout.NoViewer || GUIUtility.keyboardControl != 0) { return; }
            int step = ReadFocusStep();
            if (step != 0)
            {
                _keyFocus = true;
                _cards.StepOwnFocus(step);
            }
            // Keys play only after the player has moved focus with keys, and only while the
            // presenter is idle and reports a focused own card.
            if (_keyFocus && IsPlayPressed() && _cards.IsIdle
                          && _cards.TryGetFocusedOwnCard(out var card))
            {
                TryPlayCard(card);
            }
        }

        private static int ReadFocusStep()
        {
            var keyboard = Keyboard.current;
            var pad = Gamepad.current;
            bool left = (keyboard != null && keyboard.leftArrowKey.wasPressedThisFrame)
                        || (pad != null && pad.dpad.left.wasPressedThisFrame);
            bool right = (keyboard != null && keyboard.rightArrowKey.wasPressedThisFrame)
                         || (pad != null && pad.dpad.right.wasPressedThisFrame);
            // Both or neither pressed cancel to 0; left alone gives -1, right alone gives +1.
            if (left == right) { return 0; }
            return left ? -1 : +1;
        }

        private static bool IsPlayPressed()
        {
            var keyboard = Keyboard.current;
            var pad = Gamepad.current;
            // Enter, numpad Enter, Space or the gamepad south button all count as play.
            return (keyboard != null && (keyboard.enterKey.wasPressedThisFrame
                                         || keyboard.numpadEnterKey.wasPressedThisFrame
                                         || keyboard.spaceKey.wasPressedThisFrame))
                   || (pad != null && pad.buttonSouth.wasPressedThisFrame);
        }

        private void OnGUI()
        {
            var view = Camera.main;
            if (_source.ClientState == null || view == null) { return; }
            // Must come before any label, because it sets the font and creates _label.
            ApplyStyle();

            // Козырь и остаток колоды — сверху по центру экрана.
            GUI.Label(new Rect((Screen.width - BadgeWidth) / 2f, 8f, BadgeWidth, 30f),
                      _trumpBadge, GUI.skin.box);

            bool seated = _table.Viewer != DurakTableLayout.NoViewer;
            // A seated bar sits at the bottom right, a spectator's is centred. On a 1920-wide
            // screen that is x = 1920 - 560 - 8 = 1352 or x = (1920 - 560) / 2 = 680.
            float x = seated ? Screen.width - BarWidth - 8f : (Screen.width - BarWidth) / 2f;
            _barRect = new Rect(x, Screen.height - BarHeight - 8f, BarWidth, BarHeight);
            GUILayout.BeginArea(_barRect, GUI.skin.box);
            // The emote strip is closed for spectators, so it does not stay open after standing
            // up.
            if (seated) { DrawTurnBar(); } else { DrawSeatPicker(); _emoteStrip.Close(); }
            GUILayout.EndArea();

            // Drawn after EndArea, so the strip is placed from _barRect in screen coordinates.
            if (seated && _emotes != null) { _emoteStrip.DrawStrip(_barRect, _emotes); }
            DrawPairMarker(view);
            // Runs after the bar, so a click taken by a bar button reaches here as a used event
            // and is ignored.
            HandleClick(view);
            HoverOwnCard(view, seated);
        }

        /// <summary>Подсвечивает карту под указателем; без игрока за столом — ничего не горит.</summary>
        private void HoverOwnCard(Camera view, bool seated)
        {
            var ev = Event.current;
            // Hover is recomputed once per frame, on the Repaint pass only.
            if (ev.type != EventType.Repaint) { return; }
            if (!seated)
            {
                _cards.ClearOwnHover();
                return;
            }
            // Сдвинутая мышь возвращает подсветку к указателю.
            if (_keyFocus && !HasMouseMoved()) { return; }
            _keyFocus = false;
            var point = _lookMode.IsAiming
                ? DurakLookMode.AimPoint
                : new Vector2(ev.mousePosition.x, Screen.height - ev.mousePosition.y);
            _cards.HoverOwnCard(view, point);
        }

        /// <summary>Зрителю: выбор свободного места.</summary>
        private void DrawSeatPicker()
        {
            GUILayout.Label("Вы смотрите партию. Сядьте за стол, чтобы играть:",
                            _label, Array.Empty<GUILayoutOption>());
            GUILayout.BeginHorizontal();
            // Bounded by both the table's seat count and the number of labels.
            for (int seat = 0; seat < _table.SeatCount && seat < SitLabels.Length; seat++)
            {
                // Only seats not reported Player get a button.
                if (_seating.GetOccupancy(seat) != SeatOccupancy.Player
                    && GUILayout.Button(SitLabels[seat]))
                {
                    _seatRequests.RequestSitDown(seat);
                }
            }
            GUILayout.EndHorizontal();
        }

        private void DrawTurnBar()
        {
            GUILayout.Label(TurnLine(), _label, Array.Empty<GUILayoutOption>());
            // While the last move is rejected, the rejection text replaces the normal hint.
            GUILayout.Label(_moves.LastMoveRejected
                ? "Так ходить нельзя — выберите другую карту."
                : Hint(), _label, Array.Empty<GUILayoutOption>());
            GUILayout.BeginHorizontal();
            DrawDecisionButtons();
            GUILayout.FlexibleSpace();
            if (_emotes != null) { _emoteStrip.DrawToggle(); }
            if (GUILayout.Button("Встать", GUILayout.Width(90f))) { _seatRequests.RequestStandUp(); }
            GUILayout.EndHorizontal();
        }

        private void DrawDecisionButtons()
        {
            var options = _moves.Options;
            if (options.CanTake)
            {
                Submit(GUILayout.Button("Беру"), DurakDecision.Take());
            }
            // Offered only while defending and only when at least one card in the options allows a
            // transfer.
            if (options.Phase == GamePhase.Defense && HasTransferCard(options))
            {
                // A toggle drawn in button style reads as a pressed button and returns the new
                // state.
                SetTransfer(GUILayout.Toggle(_transfer, "Перевести картой", GUI.skin.button));
            }
            if (options.CanPass)
            {
                Submit(GUILayout.Button("Пас"), DurakDecision.Pass());
            }
        }

        private void SetTransfer(bool transfer)
        {
            // Playable cards are refreshed only on a real change, because the mode alters what
            // CanPlay accepts.
            if (transfer == _transfer) { return; }
            _transfer = transfer;
            _cards.RefreshOwnPlayable();
        }

        private static bool HasTransferCard(DurakSeatOptions options)
        {
            for (int i = 0; i < options.CardCount; i++)
            {
                // CardPlay is tested as bit flags, so a card may allow several plays at once.
                if ((options.PlayAt(i) & CardPlay.Transfer) != 0) { return true; }
            }
            return false;
        }

        private bool CanPlay(Card card)
        {
            var plays = _moves.Options.PlaysOf(card.Id);
            // In transfer mode only Transfer plays count; otherwise any non-zero play lights the
            // card.
            return _transfer ? (plays & CardPlay.Transfer) != 0 : plays != 0;
        }

        private void DrawPairMarker(Camera view)
        {
            // The marker shows only while defending outside transfer mode and with a selected
            // index still inside the presenter's pair count.
            if (_moves.MyTurnPhase != GamePhase.Defense || _transfer
                || _selectedPair < 0 || _selectedPair >= _cards.PairCount) { return; }
            // The point is lifted slightly above the pair, then flipped to GUI y and raised by 40
            // pixels, so the arrow sits over the pair.
            var point = view.WorldToScreenPoint(_cards.PairPosition(_selectedPair) + Vector3.up * 0.05f);
            GUI.Label(new Rect(point.x - 15f, Screen.height - point.y - 40f, 30f, 30f), "▼", _label);
        }

        private void HandleClick(Camera view)
        {
            var ev = Event.current;
            // Left button only. While aiming, Update takes the click at the aim point instead of
            // the cursor.
            if (ev.type != EventType.MouseDown || ev.button != 0 || _lookMode.IsAiming) { return; }
            // A picked pair or a played card consumes the event.
            if (TryPlayAt(view, new Vector2(ev.mousePosition.x, Screen.height - ev.mousePosition.y)))
            {
                ev.Use();
                return;
            }
            // A miss outside the bar and the emote strip, right of the 340-pixel left strip,
            // recaptures look mode. For example, a click at x = 200 does nothing.
            bool onBar = _barRect.Contains(ev.mousePosition) || _emoteStrip.Contains(ev.mousePosition);
            if (_lookMode.IsOn && ev.mousePosition.x > LobbyStripWidth && !onBar)
            {
                _lookMode.Recapture();
                ev.Use();
            }
        }

        /// <summary>Точка попала в карту — играет её; иначе промах молчит как было.</summary>
        private bool TryPlayAt(Camera view, Vector2 point)
        {
            // Watchers cannot act, and a presenter still animating ignores input.
            if (_moves.MyTurnPhase == GamePhase.Idle || !_cards.IsIdle) { return false; }
            var state = _source.ClientState;
            // A defender clicking an unbeaten pair selects it as the target and leaves transfer
            // mode; a beaten pair falls through to the own-card check.
            if (_moves.MyTurnPhase == GamePhase.Defense
                && _cards.TryPickPair(view, point, out int pair)
                && !state.Table[pair].IsBeaten)
            {
                _selectedPair = pair;
                SetTransfer(false);
                return true;
            }
            // Otherwise the own card under the point is tried; a miss returns false without side
            // effects.
            return _cards.TryPickOwnCard(view, point, out var card) && TryPlayCard(card);
        }

        /// <summary>Сыграть эту карту, если такой ход допустим.</summary>
        private bool TryPlayCard(Card card)
        {
            var state = _source.ClientState;
            // DurakMoveChoice builds the decision from the card's allowed plays, the table, the
            // trump suit (null without a bottom card), the selected pair and the transfer flag.
            // When it fails, nothing is submitted.
            if (!DurakMoveChoice.TryForCard(_moves.Options.PlaysOf(card.Id), card,
                                            state.Table, state.BottomCard?.Suit,
                                            _selectedPair, _transfer, out var decision))
            {
                return false;
            }
            _moves.Submit(decision);
            return true;
        }

        // Стрелки не мутят дельту: клавиатурный ход это не сдвиг мыши.
        private static bool HasMouseMoved()
        {
            // Any non-zero pointer delta this frame counts as movement.
            return Mouse.current != null && Mouse.current.delta.ReadValue().sqrMagnitude > 0f;
        }

        private string TurnLine()
        {
            // On the local player's turn the line shows the countdown; otherwise it shows whether
            // throwing in is possible.
            if (_moves.IsMyTurn) { return TimerLine(); }
            return _moves.MyTurnPhase == GamePhase.ThrowIn
                ? "Можно подкинуть — светлые карты."
                : "Ходит другой игрок.";
        }

        /// <summary>Подпись козыря и остатка колоды; без нижней карты — «Без козыря».</summary>
        public static string TrumpBadge(Card? bottomCard, int deckRemaining)
        {
            // Example: a hearts bottom card with 12 cards left gives "Козырь: ♥ черви · в колоде
            // 12".
            string trump = bottomCard == null ? "Без козыря" : $"Козырь: {SuitWord(bottomCard.Value.Suit)}";
            return $"{trump} · в колоде {deckRemaining}";
        }

        private static string SuitWord(Suit suit)
        {
            switch (suit)
            {
                case Suit.Spades:   return "♠ пики";
                case Suit.Clubs:    return "♣ трефы";
                case Suit.Diamonds: return "♦ бубны";
                case Suit.Hearts:   return "♥ черви";
                // Any value outside the four suits throws instead of showing a blank.
                default:            throw new ArgumentOutOfRangeException(nameof(suit), suit, "Неизвестная масть.");
            }
        }

        private void FollowTurn()
        {
            var state = _source.ClientState;
            if (state == null) { return; }
            _trumpBadge = TrumpBadge(state.BottomCard, state.DeckRemaining);
            // Transfer is cleared whenever the phase is not Defense, and when a turn has just
            // begun, so each new defence starts in normal mode.
            if ((_moves.MyTurnPhase != GamePhase.Defense)
                || (_moves.IsMyTurn && !_wasMyTurn)) { _transfer = false; }
            // Выбранное перезащищать нельзя; новый ход начинается с открытой пары.
            if (_selectedPair < 0 || _selectedPair >= state.Table.Count || state.Table[_selectedPair].IsBeaten)
            {
                _selectedPair = DurakMoveChoice.FirstOpenPair(state.Table);
            }
            // Recorded after the checks above, so the next call compares against this state.
            _wasMyTurn = _moves.IsMyTurn;
            // Options, the transfer flag or the pair may have changed, so the lit cards are
            // recomputed.
            _cards.RefreshOwnPlayable();
        }

        private void Submit(bool pressed, DurakDecision decision)
        {
            // GUILayout.Button returns true only on the event of the click, so each press submits
            // once.
            if (pressed) { _moves.Submit(decision); }
        }

        private string Hint()
        {
            bool aim = _lookMode.IsAiming;
            if (!_moves.IsMyTurn)
            {
                // Off-turn the hint is about throwing in when possible, otherwise about look mode.
                return _moves.MyTurnPhase != GamePhase.ThrowIn
                    ? LookHint()
                    : aim ? "Наведите точку на светлую карту и кликните, чтобы подкинуть."
                          : "Кликните светлую карту, чтобы подкинуть.";
            }
            switch (_moves.MyTurnPhase)
            {
                case GamePhase.Attack:
                    return aim ? "Наведите точку на карту и кликните, чтобы сходить."
                               : "Кликните карту, чтобы сходить.";
                case GamePhase.Defense:  return DefenseHint(aim);
                case GamePhase.ThrowIn:
                    return aim ? "Наведите точку на карту и кликните, чтобы подкинуть."
                               : "Кликните карту, чтобы подкинуть, или «Пас».";
                default:                   return string.Empty;
            }
        }

        private string DefenseHint(bool aim)
        {
            if (_transfer)
            {
                return aim ? "Наведите точку на карту того же достоинства и кликните."
                           : "Кликните карту того же достоинства, чтобы перевести.";
            }
            return aim ? "Наведите точку на карту и кликните, чтобы побить ▼."
                       : "Кликните свою карту, чтобы побить отмеченную ▼.";
        }

        /// <summary>Подсказка режима взгляда.</summary>
        private string LookHint()
        {
            if (!_lookMode.IsOn) { return "F — смотреть"; }
            return _lookMode.IsAiming ? "Esc — курсор, F — выйти" : "Клик по столу — смотреть, F — выйти";
        }

        private string TimerLine()
        {
            // Remaining seconds are rounded up and clamped at 0. With 4.2 s left it shows 5, and
            // after the deadline it shows 0. Unscaled time keeps the countdown running regardless
            // of Time.timeScale.
            int seconds = Mathf.Max(0, Mathf.CeilToInt((float)(_moves.MyTurnEndsAt - Time.unscaledTimeAsDouble)));
            // The string is rebuilt only when the number or the phase changes, not on every OnGUI
            // event.
            if (seconds != _shownSeconds || _moves.MyTurnPhase != _shownPhase)
            {
                _shownSeconds = seconds;
                _shownPhase = _moves.MyTurnPhase;
                _timerLine = $"<b>Ваш ход — {PhaseWord(_moves.MyTurnPhase)}: {seconds} с</b>";
            }
            return _timerLine;
        }

        private static string PhaseWord(GamePhase phase)
        {
            switch (phase)
            {
                case GamePhase.Attack:  return "ходите";
                case GamePhase.Defense:  return "отбивайтесь";
                case GamePhase.ThrowIn:   return "подкидывайте";
                // Any other phase falls back to the enum name.
                default:                   return phase.ToString();
            }
        }

        private void ApplyStyle()
        {
            // Встроенный шрифт IMGUI не рисует кириллицу — без заданного шрифта
            // русские подписи в браузере не покажутся.
            if (_font != null) { GUI.skin.font = _font; }
            else if (!_fontReported)
            {
                // The error is logged once, not on every OnGUI call.
                _fontReported = true;
                Debug.LogError("DurakTableControls: шрифт не задан, кириллица в браузере не покажется.", this);
            }
            // Таймер выделен тегом <b>, поэтому стилю нужен richText.
            _label ??= new GUIStyle(GUI.skin.label) { richText = true, alignment = TextAnchor.MiddleCenter };
        }
    }
}
