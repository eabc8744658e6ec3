/*
 * Draws a card table from a queue of game events. A start message and later events arrive from the
 * table source and are queued in DurakPresentationQueue. For each event, LateUpdate feeds the
 * queue, and the queue calls back into ShowGame or ShowEvent. Those callbacks create, reuse or
 * release pooled CardView objects and apply the event to a local DurakClientState. They then lay
 * out every pile from that state, moving cards by arm throws, arm takes, free flights or instant
 * placement. Hover, picking and focus stepping for the local hand read the sorted own hand and its
 * views, which always share indices.
 */
using System;
using System.Collections.Generic;
using Durak.Core;
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.Cards;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>Рисует на столе карты: колода с козырем, биты, пары и руку каждого игрока.</summary>
    [RequireComponent(typeof(DurakTableView), typeof(DurakSeatFigures))]
    public sealed class DurakCardPresenter : MonoBehaviour
    {
        /// <summary>
        /// Raised after a new game is laid out without animation.
        /// </summary>
        public event Action<DurakGameStart> GameShown;

        /// <summary>
        /// Raised after each event is shown; the flag is false when the queue was catching up and
        /// cards were placed without animation.
        /// </summary>
        public event Action<DurakEvent, bool> EventShown;

        [Tooltip("Масштаб карты в руке соперника, как у префаба карты: на столе 2, настоящая карта — 1.")]
        [SerializeField, Min(0.1f)] private float _heldCardScale = 1.2f;

        [Tooltip("Пул карт стола.")]
        [SerializeField] private CardPool _pool;

        [Header("Свой веер")]
        [Tooltip("Карта в фокусе и карты, которыми сходить нельзя.")]
        [SerializeField] private OwnFanFocus _ownFocus = new OwnFanFocus();

        [Header("Бросок рукой")]
        [Tooltip("Точки клипа Xod, по которым сыгравший берёт карту и бросает её на стол.")]
        [SerializeField] private ThrowTiming _throwTiming = ThrowTiming.Default;

        [Header("Добор рукой")]
        [Tooltip("Точки клипа Vziat, по которым место берёт карты добора из колоды; первая раздача идёт без руки.")]
        [SerializeField] private TakeTiming _takeTiming = TakeTiming.Default;

        /// <summary>Столько карт-соперников показано в веере, сколько бы их в руке ни было.</summary>
        public const int MaxShownPerOpponent = 10;

        /// <summary>В колоде показано не больше шести карт.</summary>
        public const int MaxDeckLayers = 6;

        /// <summary>В бито показано не больше восьми карт.</summary>
        public const int MaxDiscardLayers = 8;

        /// <summary>
        /// Focus index meaning that no own card is focused or picked.
        /// </summary>
        private const int NoOwnCard = -1;

        /// <summary>
        /// Queue backlog up to which events play at normal speed; each extra pending event adds
        /// PacePerEvent, capped at MaxPace.
        /// </summary>
        private const int CalmBacklog = 3;
        private const float PacePerEvent = 0.15f;
        private const float MaxPace = 2.5f;

        private readonly DurakPresentationQueue _queue = new DurakPresentationQueue();
        /// <summary>
        /// Every card whose face is known, by id, whether it lies in the deck as trump, on the
        /// table, in the own hand or face up on its way somewhere; TakeKnown removes a card once it
        /// becomes an anonymous back or a discard layer.
        /// </summary>
        private readonly Dictionary<CardId, CardView> _known = new Dictionary<CardId, CardView>();
        private readonly List<CardView> _deck = new List<CardView>();
        private readonly List<CardView> _discard = new List<CardView>();
        /// <summary>
        /// Back-face views per opponent seat, capped at MaxShownPerOpponent; grown lazily by Fan,
        /// so it may be shorter than the seat count.
        /// </summary>
        private readonly List<List<CardView>> _fans = new List<List<CardView>>();
        /// <summary>
        /// The viewer's hand, sorted by CompareInHand; index i always matches _ownViews[i] and the
        /// focus slot i.
        /// </summary>
        private readonly List<Card> _ownHand = new List<Card>();
        private readonly List<CardView> _ownViews = new List<CardView>();
        /// <summary>
        /// Only the attack card of each pair, in slot order, so pair picking and PairPosition hit
        /// attack cards alone.
        /// </summary>
        private readonly List<CardView> _pairViews = new List<CardView>();
        /// <summary>
        /// Scratch list reused by PrepareThrow for the views of one played event.
        /// </summary>
        private readonly List<CardView> _played = new List<CardView>(4);

        private DurakTableView _table;
        private DurakSeatFigures _figures;
        private IDurakTableSource _source;
        private CardFlights _flights;

        private DurakThrows _throws;
        private DurakTakes _takes;
        private DurakPointing _pointing;
        /// <summary>
        /// View the current CardDrawn event hands to the take arm; reset for every event and null
        /// when the drawn card was dismissed from a full fan.
        /// </summary>
        private CardView _drawn;
        /// <summary>
        /// Becomes true at the FirstAttackerChosen event; until then draws are placed without the take arm,
        /// so the first deal goes without a hand.
        /// </summary>
        private bool _dealt;
        /// <summary>
        /// Local replica of the game as shown so far; null before a game starts and after a
        /// disconnect, and most methods return early on null.
        /// </summary>
        private DurakClientState _shown;
        private Vector3 _cardHalfSize;
        private Comparison<Card> _handOrder;
        private Suit? _trump;
        private Predicate<Card> _canPlay;

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _figures = GetComponent<DurakSeatFigures>();
            _source = GetComponent<IDurakTableSource>();
            // Cached once so sorting the hand does not allocate a new delegate each layout.
            _handOrder = CompareInHand;
            _flights = new CardFlights(_pool);
            _throws = new DurakThrows(_figures, _throwTiming, _flights.MoveTo);
            _takes = new DurakTakes(_figures, _takeTiming, _flights.MoveTo);
            // Pointing gets two callbacks into this presenter: one to resolve a pointed card in a
            // seat's fan and one to tell whether that seat's arm is throwing or taking.
            _pointing = new DurakPointing(
                _figures, _throwTiming, GetComponent<IDurakPointing>(),
                FindPointedCard, IsArmBusy);
            _queue.GameShown += ShowGame;
            _queue.EventShown += ShowEvent;

            if (_pool == null)
                Debug.LogError($"{nameof(DurakCardPresenter)}: пул карт не задан — карт на столе не будет.", this);
        }

        private void OnEnable()
        {
            // Without a pool nothing subscribes, so no events are queued and the table stays
            // empty.
            if (_pool == null) return;
            _source.GameStarted += _queue.Enqueue;
            _source.EventReceived += _queue.Enqueue;
            _source.ClientStateChanged += ForgetIfDisconnected;
            _table.LayoutChanged += RelayoutAtOnce;
        }

        private void OnDisable()
        {
            if (_pool == null) return;
            _source.GameStarted -= _queue.Enqueue;
            _source.EventReceived -= _queue.Enqueue;
            _source.ClientStateChanged -= ForgetIfDisconnected;
            _table.LayoutChanged -= RelayoutAtOnce;
        }

        private void LateUpdate()
        {
            Advance(Time.deltaTime);
        }

        private void Advance(float deltaTime)
        {
            // Playback speeds up with the backlog; arms, takes and flights all advance by the
            // scaled step, while focus easing keeps real time.
            float pace = PaceOf(_queue.PendingCount);
            float step = deltaTime * pace;
            _figures.SetReachSpeed(pace);
            // The queue is frozen while a throw is held or while the next play must wait for its
            // seat's take arm to let go, so the event does not start before its cards are in hand.
            _queue.Tick(_throws.IsHolding || IsPlayWaitingForTake() ? 0f : step);
            // Once nothing is pending, open take arms are closed.
            if (_queue.IsIdle) _takes.CloseAll();
            _ownFocus.Ease(deltaTime);
            // Fans are re-placed every frame on their current anchors, which follow the seated
            // figures.
            FollowHands();
            TickPointing();
            _throws.Tick(step);
            _takes.Tick(step);
            _flights.Tick(step);
        }

        private void TickPointing()
        {
            if (_shown == null) return;
            int focused = _ownFocus.Focused;
            // Own pointing is -1 when no card is focused; otherwise CardPointing encodes the
            // focused index together with the fan size.
            short own = focused == NoOwnCard
                ? (short)-1
                : CardPointing.Of(focused, _ownFocus.Count);
            _pointing.Tick(_table.SeatCount, _shown.Viewer, own, HeldCardLength);
        }

        private bool FindPointedCard(int seat, short pointing, out CardView card)
        {
            // The viewer's seat resolves into the own views; another seat resolves only if a fan
            // list exists for it, else there is no card.
            List<CardView> fan = seat == _shown.Viewer ? _ownViews : seat < _fans.Count ? _fans[seat] : null;
            int index = fan == null ? -1 : CardPointing.IndexOf(pointing, fan.Count);
            // A negative index from CardPointing means the pointed card is not in this fan.
            card = index >= 0 ? fan[index] : null;
            return card != null;
        }

        private bool IsArmBusy(int seat)
        {
            return _throws.IsBusy(seat) || _takes.IsBusy(seat);
        }

        private static float PaceOf(int backlog)
        {
            // Example: backlog 3 gives 1; backlog 5 gives 1 + 2 × 0.15 = 1.3; backlog 13 reaches
            // 2.5; backlog 0 would give 0.55 and is clamped up to 1.
            return Mathf.Clamp(1f + (backlog - CalmBacklog) * PacePerEvent, 1f, MaxPace);
        }

        private bool IsPlayWaitingForTake()
        {
            // Only the next queued event matters, and only when it is a play by a seat whose take
            // arm still holds drawn cards.
            if (!_queue.TryPeekEvent(out DurakEvent gameEvent)) return false;
            if (!IsPlay(gameEvent.Type) || !_takes.HoldsCardsOf(gameEvent.Seat)) return false;

            // Closing the takes here lets the arm release, so a later frame can let the play
            // through.
            _takes.CloseAll();
            return true;
        }

        /// <summary>Колода догнана, броски круга лежат на столе, касаний к картам никто не ждёт.</summary>
        public bool IsIdle
        {
            // Flights, throws and takes must all be finished as well as the queue, so callers
            // waiting on this see cards at rest.
            get { return _queue.IsIdle && _flights.Count == 0 && !_throws.IsHolding && !_takes.IsHolding; }
        }

        /// <summary>Сколько пар карт лежит на столе.</summary>
        public int PairCount => _pairViews.Count;

        public bool TryPickOwnCard(Camera camera, Vector2 screenPoint, out Card card)
        {
            int index = PickOwnIndex(camera, screenPoint);
            // Any hovered card can be focused, but only a card marked playable is returned as
            // picked.
            bool playable = index != NoOwnCard && _ownFocus.IsPlayable(index);
            card = playable ? _ownHand[index] : default(Card);
            return playable;
        }

        public void HoverOwnCard(Camera camera, Vector2 screenPoint)
        {
            _ownFocus.Focus(PickOwnIndex(camera, screenPoint));
        }

        public void ClearOwnHover()
        {
            _ownFocus.Focus(NoOwnCard);
        }

        public bool TryGetFocusedOwnCard(out Card card)
        {
            int focused = _ownFocus.Focused;
            card = focused != NoOwnCard ? _ownHand[focused] : default(Card);
            return focused != NoOwnCard;
        }

        public void StepOwnFocus(int direction)
        {
            int count = _ownFocus.Count;
            // With nothing focused, stepping right starts before the first card and stepping left
            // after the last one. Example: 5 cards, direction -1 gives from 5, next 4. Steps past
            // either end, or a zero step with no focus, change nothing.
            int from = _ownFocus.Focused != NoOwnCard ? _ownFocus.Focused : direction > 0 ? -1 : count;
            int next = from + direction;
            if (next >= 0 && next < count) _ownFocus.Focus(next);
        }

        public void SetOwnPlayableRule(Predicate<Card> canPlay)
        {
            // The rule is kept and applied again whenever the own hand is laid out anew.
            _canPlay = canPlay;
            RefreshOwnPlayable();
        }

        public void RefreshOwnPlayable()
        {
            if (_canPlay == null) return;
            for (int i = 0; i < _ownFocus.Count; i++)
                _ownFocus.SetPlayable(i, _canPlay(_ownHand[i]));
        }

        private int PickOwnIndex(Camera camera, Vector2 screenPoint)
        {
            Transform anchor = _ownViews.Count > 0 && _shown != null ? _figures.FanAnchorAt(_shown.Viewer) : null;
            if (anchor == null) return NoOwnCard;

            // Resting poses are tested first so a lifted or scaled focused card does not shift the
            // hit areas of its neighbours.
            int resting = PickRestingOwnIndex(camera, anchor, screenPoint);
            int focused = _ownFocus.Focused;
            // If no resting pose is hit, the focused card's actual transform is tried, so a raised
            // card stays under the pointer.
            if (resting == NoOwnCard && focused != NoOwnCard
                && CardPicking.HitsCard(camera, _ownViews[focused].transform, _cardHalfSize, screenPoint))
                return focused;
            return resting;
        }

        private int PickRestingOwnIndex(Camera camera, Transform anchor, Vector2 screenPoint)
        {
            float heldLength = HeldCardLength;
            // Tested from the last index down, so where cards overlap the higher index is chosen.
            for (int i = _ownViews.Count - 1; i >= 0; i--)
            {
                Pose pose = CardTarget.OnAnchor(
                    anchor, DurakCardLayout.HeldCard(i, _ownViews.Count, heldLength, DurakCardLayout.OwnFan), _heldCardScale).WorldPose();
                if (CardPicking.HitsCard(camera, pose, _heldCardScale, _cardHalfSize, screenPoint)) return i;
            }

            return NoOwnCard;
        }

        public bool TryPickPair(Camera camera, Vector2 screenPoint, out int pair)
        {
            // The first attack card hit wins; defense cards are not tested.
            for (pair = 0; pair < _pairViews.Count; pair++)
            {
                if (CardPicking.HitsCard(camera, _pairViews[pair].transform, _cardHalfSize, screenPoint))
                    return true;
            }

            pair = -1;
            return false;
        }

        /// <summary>
        /// Uses the attack card's current position; an index outside the pair count throws from the
        /// list indexer.
        /// </summary>
        public Vector3 PairPosition(int pair) => _pairViews[pair].transform.position;

        private void ShowGame(DurakGameStart start)
        {
            // All views of the previous game return to the pool before the new state is built.
            ReleaseAll();
            _dealt = false;
            _shown = new DurakClientState(start.Viewer, start.PlayerCount, start.DeckCount);
            // A new game is laid out at once: deck backs spawn and snap, with no flights.
            Relayout(animate: false);
            GameShown?.Invoke(start);
        }

        private void ShowEvent(DurakEvent gameEvent)
        {
            if (_shown == null)
            {
                Debug.LogError($"{nameof(DurakCardPresenter)}: событие {gameEvent.Type} пришло раньше начала партии — не показано.", this);
                return;
            }

            // While the queue is catching up, every card is placed directly and arms stay still.
            bool animate = !_queue.IsCatchingUp;
            _drawn = null;

            // Views are created or moved between piles before Apply, because DrawCard and the
            // others read the state as it was before this event, such as the remaining deck count.
            TakeCardsFor(gameEvent, animate);
            // Throw and take arms are prepared before Relayout so MoveOrThrow can hand the new
            // targets to them instead of to a free flight.
            bool thrown = animate && PrepareThrow(gameEvent);
            PrepareTake(gameEvent, animate);
            _shown.Apply(gameEvent);
            Relayout(animate);
            _takes.EndPrepare();
            // Set after PrepareTake, so the FirstAttackerChosen event itself and every draw before it go
            // without the take arm.
            _dealt |= gameEvent.Type == DurakEventType.FirstAttackerChosen;

            // The throw starts only after Relayout has given it the targets of the played cards.
            if (thrown) _throws.Begin(HeldCardLength);
            EventShown?.Invoke(gameEvent, animate);
        }

        private void PrepareTake(DurakEvent gameEvent, bool animate)
        {
            // A take happens only for an animated draw after the first deal, and only when the
            // drawn card has a view that stays in a pile.
            bool taking = animate && _dealt
                && gameEvent.Type == DurakEventType.CardDrawn
                && _drawn != null;
            if (!taking) { _takes.CloseAll(); return; }

            // Any throw of this seat yields before the take is prepared, as PrepareThrow does for
            // takes.
            _throws.Yield(gameEvent.Seat);
            _takes.Prepare(gameEvent.Seat, _drawn, HeldCardLength);
        }

        private bool PrepareThrow(DurakEvent gameEvent)
        {
            if (!IsPlay(gameEvent.Type)) return false;

            _played.Clear();
            // Every played card must already be in _known: the viewer's cards from their draws,
            // opponents' cards from RevealPlayedCards just before.
            for (int i = 0; i < gameEvent.Cards.Count; i++) _played.Add(_known[gameEvent.Cards[i].Id]);
            _takes.Yield(gameEvent.Seat);
            // The arm's answer decides whether ShowEvent begins a throw for this event.
            return _throws.Prepare(gameEvent.Seat, _played);
        }

        /// <summary>События, чьи карты играет сам сыгравший.</summary>
        private static bool IsPlay(DurakEventType type)
        {
            return type == DurakEventType.Attacked
                || type == DurakEventType.Defended
                || type == DurakEventType.ThrownIn
                || type == DurakEventType.Transferred;
        }

        private void TakeCardsFor(DurakEvent gameEvent, bool animate)
        {
            switch (gameEvent.Type)
            {
                case DurakEventType.BottomCardRevealed:
                    // The trump card spawns face up on the top deck layer; LayDeck then moves it
                    // to the trump spot.
                    _known.Add(gameEvent.Cards[0].Id, Spawn(DeckTop(), gameEvent.Cards[0]));
                    break;

                case DurakEventType.CardDrawn:
                    DrawCard(gameEvent.Seat, gameEvent.Cards, animate);
                    break;

                case DurakEventType.Attacked:
                case DurakEventType.Defended:
                case DurakEventType.ThrownIn:
                case DurakEventType.Transferred:
                    RevealPlayedCards(gameEvent.Seat, gameEvent.Cards);
                    break;

                case DurakEventType.PickedUp:
                    PickUpCards(gameEvent.Seat, gameEvent.Cards, animate);
                    break;

                case DurakEventType.BeatOff:
                    BeatOffCards(gameEvent.Cards, animate);
                    break;
            }
        }

        private void DrawCard(int seat, IReadOnlyList<Card> cards, bool animate)
        {
            // Read before Apply, so a remaining count of 1 with a known bottom card means this
            // draw takes the trump itself.
            bool trumpUnderneath = IsTrumpInDeck(_shown) && _shown.DeckRemaining == 1;

            if (cards.Count > 0)
            {
                // The viewer's drawn card gets a face view unless it is the trump, whose view
                // already exists; LayOwnHand later moves it into the hand.
                if (!trumpUnderneath) _known.Add(cards[0].Id, Spawn(DeckTop(), cards[0]));
                _drawn = _known[cards[0].Id];
                return;
            }

            // For an opponent the card is the trump view, taken out of _known, or a new back.
            CardView view = trumpUnderneath ? TakeKnown(_shown.BottomCard.Value.Id) : Spawn(DeckTop(), null);
            // Only a card that stays in the fan goes to the take arm; an overflowing one is
            // dismissed and no take follows.
            _drawn = AddToPile(Fan(seat), MaxShownPerOpponent, view, FanEnd(seat), animate) ? view : null;
        }

        private void RevealPlayedCards(int seat, IReadOnlyList<Card> cards)
        {
            // The viewer's played cards already have views in the hand.
            if (seat == _shown.Viewer) return;

            CardTarget source = FanSource(seat);
            // Opponents' cards appear face up where their fan ends; the fan itself shrinks later,
            // when LayFan trims it to the new hand count.
            for (int i = 0; i < cards.Count; i++) _known.Add(cards[i].Id, Spawn(source, cards[i]));
        }

        private void PickUpCards(int seat, IReadOnlyList<Card> cards, bool animate)
        {
            // Cards taken by the viewer stay in _known and are placed by LayOwnHand.
            if (seat == _shown.Viewer) return;

            for (int i = 0; i < cards.Count; i++)
                AddToPile(Fan(seat), MaxShownPerOpponent, TakeKnown(cards[i].Id), FanEnd(seat), animate);
        }

        private void BeatOffCards(IReadOnlyList<Card> cards, bool animate)
        {
            // Overflowing cards go to the top discard layer before leaving.
            CardTarget end = OnTable(DurakCardLayout.DiscardCard(MaxDiscardLayers - 1, _table.TableHeight));
            for (int i = 0; i < cards.Count; i++)
                AddToPile(_discard, MaxDiscardLayers, TakeKnown(cards[i].Id), end, animate);
        }

        private bool AddToPile(List<CardView> pile, int capacity, CardView view, CardTarget overflowTo, bool animate)
        {
            // Returns true when the view stays in the pile; a false result means it is dismissed
            // or released and must not be used again.
            if (pile.Count < capacity)
            {
                pile.Add(view);
                return true;
            }

            // На карту, ушедшую за предел, второй стопки нет: её только убирают.
            if (animate) _flights.Dismiss(view, overflowTo);
            else Release(view);
            return false;
        }

        private void Relayout(bool animate)
        {
            if (!animate)
            {
                // A jump without animation first cancels arms and ends flights, so no pending move
                // drags cards off their snapped poses.
                _throws.CancelAll();
                _takes.CancelAll();
                _flights.FinishAll();
            }

            // Trump suit is refreshed before LayHands so the hand sorts with the current bottom
            // card.
            _trump = _shown.BottomCard?.Suit;
            float tableHeight = _table.TableHeight;
            LayDeck(tableHeight, animate);
            LayDiscard(tableHeight, animate);
            LayPairs(tableHeight, animate);
            LayHands(animate);
        }

        private void LayDeck(float height, bool animate)
        {
            bool trumpShown = IsTrumpInDeck(_shown);
            // The trump shows only while the deck still has cards and a known bottom card.
            if (trumpShown) Lay(_known[_shown.BottomCard.Value.Id], DurakCardLayout.TrumpCard(height), animate);

            // The trump is not counted among the backs. Example: 20 left with trump gives 19,
            // capped to 6 backs; 3 left gives 2.
            int count = Mathf.Min(_shown.DeckRemaining - (trumpShown ? 1 : 0), MaxDeckLayers);
            // Extra backs are released from the top; missing ones spawn at the bottom layer and
            // then move to their own layers.
            SyncPile(_deck, count, OnTable(DurakCardLayout.DeckCard(0, height)));
            for (int i = 0; i < _deck.Count; i++) Lay(_deck[i], DurakCardLayout.DeckCard(i, height), animate);
        }

        private void LayDiscard(float height, bool animate)
        {
            // Discard shows at most 8 backs however many cards were beaten off.
            SyncPile(_discard, Mathf.Min(_shown.DiscardCount, MaxDiscardLayers), OnTable(DurakCardLayout.DiscardCard(0, height)));
            for (int i = 0; i < _discard.Count; i++) Lay(_discard[i], DurakCardLayout.DiscardCard(i, height), animate);
        }

        private void LayPairs(float height, bool animate)
        {
            // Rebuilt from the state in slot order, so pair indexes match the state's table; every
            // attack and defense must have a view in _known.
            _pairViews.Clear();
            int total = _shown.Table.Count;
            for (int slot = 0; slot < total; slot++)
            {
                BoutPair pair = _shown.Table[slot];
                CardView attack = _known[pair.Attack.Id];
                Lay(attack, DurakCardLayout.PairAttack(slot, total, height), animate);
                _pairViews.Add(attack);
                if (pair.Defense != null)
                    Lay(_known[pair.Defense.Value.Id], DurakCardLayout.PairDefense(slot, total, height), animate);
            }
        }

        private void LayHands(bool animate)
        {
            for (int seat = 0; seat < _table.SeatCount; seat++)
            {
                // Each figure learns whether its seat still holds cards, for every seat including
                // the viewer's.
                _figures.SetHasCards(seat, _shown.HandCount(seat) > 0);

                if (seat == _shown.Viewer) LayOwnHand(animate);
                else LayFan(seat, animate);
            }
        }

        private void LayFan(int seat, bool animate)
        {
            List<CardView> fan = Fan(seat);
            Transform anchor = FanAnchor(seat);
            float heldLength = HeldCardLength;

            // Opponent fans show at most 10 backs; new ones spawn at the pose of a one-card fan.
            SyncPile(fan, Mathf.Min(_shown.HandCount(seat), MaxShownPerOpponent), HeldTarget(anchor, 0, 1, DurakCardLayout.OpponentFan, heldLength));
            for (int i = 0; i < fan.Count; i++)
                Lay(fan[i], HeldTarget(anchor, i, fan.Count, DurakCardLayout.OpponentFan, heldLength), animate);
        }

        private void FollowHands()
        {
            float heldLength = HeldCardLength;
            for (int seat = 0; seat < _fans.Count; seat++)
                FollowHand(_fans[seat], seat, DurakCardLayout.OpponentFan, heldLength);

            // A viewer of -1 has no own hand to follow.
            if (_shown != null && _shown.Viewer != -1) FollowOwnHand(_shown.Viewer, heldLength);
        }

        private void FollowOwnHand(int seat, float heldLength)
        {
            Transform anchor = _ownViews.Count > 0 ? _figures.FanAnchorAt(seat) : null;
            if (anchor == null) return;

            for (int i = 0; i < _ownViews.Count; i++)
            {
                // Pose and scale come from the focus, which eases the focused card out of the fan;
                // Paint shades unplayable cards.
                Pose pose = _ownFocus.PoseOf(i, heldLength, DurakCardLayout.OwnFan);
                CardFlights.Place(_ownViews[i],
                    CardTarget.OnAnchor(anchor, pose, _heldCardScale * _ownFocus.ScaleOf(i)));
                _ownFocus.Paint(i, _ownViews[i]);
            }
        }

        private void ResetOwnFocus()
        {
            // Focus is sized to the new hand and the playable rule is applied again, since indexes
            // may now point to other cards.
            _ownFocus.Reset(_ownViews.Count);
            RefreshOwnPlayable();
        }

        private void ClearOwnShades()
        {
            for (int i = 0; i < _ownViews.Count; i++) _ownViews[i].ClearShade();
        }

        private void FollowHand(List<CardView> fan, int seat, FanSpread spread, float heldLength)
        {
            // Unlike FanAnchor, a missing anchor is skipped here instead of throwing, because this
            // runs every frame.
            Transform anchor = fan.Count > 0 ? _figures.FanAnchorAt(seat) : null;
            if (anchor == null) return;

            for (int i = 0; i < fan.Count; i++)
                CardFlights.Place(fan[i], HeldTarget(anchor, i, fan.Count, spread, heldLength));
        }

        private void LayOwnHand(bool animate)
        {
            _ownHand.Clear();
            _ownHand.AddRange(_shown.Hand);
            _ownHand.Sort(_handOrder);
            // Shades are cleared on the old views before the list is rebuilt, so a card leaving
            // the hand does not keep its shade.
            ClearOwnShades();

            _ownViews.Clear();
            Transform anchor = FanAnchor(_shown.Viewer);
            float heldLength = HeldCardLength;
            for (int i = 0; i < _ownHand.Count; i++)
            {
                // Every hand card must have a view in _known, from a draw, a trump or a pickup.
                CardView view = _known[_ownHand[i].Id];
                Lay(view, HeldTarget(anchor, i, _ownHand.Count, DurakCardLayout.OwnFan, heldLength), animate);
                _ownViews.Add(view);
            }

            ResetOwnFocus();
        }

        private void SyncPile(List<CardView> pile, int count, CardTarget spawnAt)
        {
            while (pile.Count > count)
            {
                // Trims from the end, releasing each view before dropping it from the list.
                Release(pile[pile.Count - 1]);
                pile.RemoveAt(pile.Count - 1);
            }

            while (pile.Count < count)
                pile.Add(Spawn(spawnAt));
        }

        private void Lay(CardView view, Pose pose, bool animate)
        {
            Lay(view, OnTable(pose), animate);
        }

        private void Lay(CardView view, CardTarget target, bool animate)
        {
            if (animate) MoveOrThrow(view, target);
            else CardFlights.Place(view, target);
        }

        private void MoveOrThrow(CardView view, CardTarget target)
        {
            // A throw arm gets the first chance at a target, then a take arm; only a card neither
            // arm claims flies on its own.
            if (!_throws.TryCatch(view, target) && !_takes.TryCatch(view, target))
                _flights.MoveTo(view, target);
        }

        private CardView Spawn(CardTarget at, Card? face = null)
        {
            CardView view = _pool.Take();
            // The card's half size is measured once, from the first view taken, and reused for
            // every hit test.
            if (_cardHalfSize == Vector3.zero)
                _cardHalfSize = view.GetComponentInChildren<MeshFilter>().sharedMesh.bounds.extents;

            if (face != null) view.SetCard(face.Value.Rank, face.Value.Suit);
            else view.ShowBack();

            CardFlights.Place(view, at);
            return view;
        }

        private void Release(CardView view)
        {
            // The view is detached from takes and flights before it goes back to the pool, so
            // neither keeps moving a reused view.
            _takes.Forget(view);
            _flights.Cancel(view);
            _pool.Return(view);
        }

        private void ReleaseAll()
        {
            _throws.CancelAll();
            _takes.CancelAll();
            // Flights are cleared without finishing because every view returns to the pool next.
            _flights.Clear();
            _pool.ReturnAll();

            _known.Clear();
            _deck.Clear();
            _discard.Clear();
            _ownHand.Clear();
            _ownViews.Clear();
            _pairViews.Clear();
            ResetOwnFocus();
            foreach (var fan in _fans) fan.Clear();

            // Персонажам иначе останется флажок с прошлой партии.
            for (int seat = 0; seat < _table.SeatCount; seat++) _figures.SetHasCards(seat, false);
        }

        private void ForgetIfDisconnected()
        {
            // Acts only when the source has lost its client state while a game is still shown.
            if (_source.ClientState != null || _shown == null) return;

            // Pending events are dropped too, so nothing from the old game is replayed on an empty
            // table.
            _queue.Clear();
            ReleaseAll();
            _shown = null;
        }

        private void RelayoutAtOnce()
        {
            // A layout change snaps every card into its new place at once.
            if (_shown != null) Relayout(animate: false);
        }

        private CardView TakeKnown(CardId id)
        {
            // Throws KeyNotFoundException if the id is unknown; the view leaves _known for good.
            CardView view = _known[id];
            _known.Remove(id);
            return view;
        }

        private List<CardView> Fan(int seat)
        {
            while (_fans.Count <= seat) _fans.Add(new List<CardView>());
            return _fans[seat];
        }

        /// <summary>Карта, взятая с руки соперника, летит с позиции последней карты его веера.</summary>
        private CardTarget FanSource(int seat)
        {
            List<CardView> fan = Fan(seat);
            if (fan.Count > 0)
            {
                Transform edge = fan[fan.Count - 1].transform;
                return CardTarget.InWorld(new Pose(edge.position, edge.rotation), edge.localScale.x);
            }

            return HeldTarget(FanAnchor(seat), 0, 1, DurakCardLayout.OpponentFan, HeldCardLength);
        }

        private CardTarget FanEnd(int seat)
        {
            // Last slot of a full 10-card fan, where cards that do not fit in an opponent's fan go
            // before they are released.
            return HeldTarget(FanAnchor(seat), MaxShownPerOpponent - 1, MaxShownPerOpponent, DurakCardLayout.OpponentFan, HeldCardLength);
        }

        private Transform FanAnchor(int seat)
        {
            Transform anchor = _figures.FanAnchorAt(seat);
            if (anchor == null)
                throw new InvalidOperationException($"{nameof(DurakCardPresenter)}: у персонажа места {seat} нет опоры веера — карты в руке показать негде.");
            return anchor;
        }

        private float HeldCardLength
        {
            get
            {
                // Length grows with the held scale and shrinks as the pool's card scale grows.
                // Example: held scale 1.2 with a card scale of 2 gives 0.18 × 1.2 / 2 = 0.108.
                return DurakCardLayout.CardLength * _heldCardScale / _pool.CardScale;
            }
        }

        private CardTarget HeldTarget(Transform anchor, int index, int count, FanSpread spread, float length)
        {
            Pose pose = DurakCardLayout.HeldCard(index, count, length, spread);
            return CardTarget.OnAnchor(anchor, pose, _heldCardScale);
        }

        private CardTarget DeckTop()
        {
            // Top layer of the deck backs, or the bottom layer when none are left.
            return OnTable(DurakCardLayout.DeckCard(Mathf.Max(_deck.Count - 1, 0), _table.TableHeight));
        }

        private Pose ToWorld(Pose pose)
        {
            Transform t = transform;
            return new Pose(t.TransformPoint(pose.position), t.rotation * pose.rotation);
        }

        private CardTarget OnTable(Pose pose)
        {
            // Layout poses are local to this table; the result is in world space with the pool's
            // table card scale.
            return CardTarget.InWorld(ToWorld(pose), _pool.CardScale);
        }

        private static bool IsTrumpInDeck(DurakClientState state)
        {
            return state.BottomCard != null && state.DeckRemaining > 0;
        }

        /// <summary>Козыри уходят в конец руки, остальные лежат по мастям, внутри масти — по старшинству.</summary>
        private int CompareInHand(Card a, Card b)
        {
            bool aTrump = _trump != null && a.Suit == _trump.Value;
            bool bTrump = _trump != null && b.Suit == _trump.Value;
            // Trumps sort after every other card; other suits follow their enum order, and within
            // a suit cards go by CardStrength of rank, weaker first.
            if (aTrump != bTrump) return aTrump ? 1 : -1;
            if (a.Suit != b.Suit) return a.Suit.CompareTo(b.Suit);
            return CardStrength.Of(a.Rank).CompareTo(CardStrength.Of(b.Rank));
        }
    }
}
