/*
 * Lays round cards out on the table. Round events from the IRoundEventSource beside it go into a
 * PresentationQueue. Each event the queue releases goes to Show, which deals, reveals, splits or
 * clears cards. Show is attached when the queue is created, ahead of any EventReceived subscriber.
 * Card views come from a pool and are tracked per seat and hand. At most one card flies from the
 * shoe at a time, moved each Update before the queue is ticked.
 */
using System.Collections.Generic;
using Blackjack.Core.Round;
using Platform.Cards;
using Platform.View.Cards;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Раскладывает карты раунда по местам стола. Только отображение: суммы
    /// и правила считает <see cref="ClientTableState"/>.
    ///
    /// События идут через <see cref="PresentationQueue"/>, и подписчики
    /// <see cref="EventReceived"/> получают их в том же порядке и темпе,
    /// в каком карты появляются на столе.
    /// </summary>
    [RequireComponent(typeof(TableView))]
    public sealed class TableCardPresenter : MonoBehaviour, IRoundPresentation, IRoundEventSource
    {
        private const int DealerSeatIndex = -1;

        [SerializeField]
        private CardPool _pool;

        [SerializeField]
        private float _flightSeconds = 0.35f;

        [SerializeField]
        private float _cardStep = 0.03f;

        [SerializeField]
        private float _cardLift = 0.003f;

        /// <summary>
        /// Cards on the table per seat and hand, keyed by MakeKey; list order is the slot order
        /// used for fanning.
        /// </summary>
        private readonly Dictionary<int, List<CardView>> _cardsInHand = new Dictionary<int, List<CardView>>();

        private TableView _table;
        private IRoundEventSource _source;
        private PresentationQueue _queue;
        /// <summary>
        /// The card currently moving from the shoe, or null.
        /// </summary>
        private CardView _flying;
        /// <summary>
        /// Face-down card waiting for HoleCardRevealed; only the most recently dealt hidden card is
        /// kept.
        /// </summary>
        private CardView _holeCard;
        private Vector3 _flightFrom;
        private Vector3 _flightTo;
        private Quaternion _flightRotation;
        private float _flightProgress;

        /// <summary>
        /// Forwards to the queue's EventShown, so subscribers receive each event as it is shown on
        /// the table.
        /// </summary>
        public event System.Action<RoundEvent> EventReceived
        {
            add { Queue.EventShown += value; }
            remove { Queue.EventShown -= value; }
        }

        /// <summary>Летит ли сейчас карта.</summary>
        public bool IsAnimating => _flying != null;

        public int PendingCount => Queue.PendingCount;

        /// <summary>
        /// Created on first use, so subscriptions through EventReceived work whether or not Awake
        /// has run yet.
        /// </summary>
        private PresentationQueue Queue => _queue ?? (_queue = CreateQueue());

        private void Awake()
        {
            _table = GetComponent<TableView>();
            _source = GetComponent<IRoundEventSource>();

            if (_source == null)
            {
                Debug.LogError("TableCardPresenter: рядом нет источника событий раунда.", this);
            }
        }

        private void OnEnable()
        {
            if (_source != null)
            {
                // Incoming events are only queued here; they reach Show and subscribers when Tick
                // releases them.
                _source.EventReceived += Queue.Enqueue;
            }
        }

        private void OnDisable()
        {
            if (_source != null)
            {
                _source.EventReceived -= Queue.Enqueue;
            }
        }

        private void Update()
        {
            // The flight is advanced before Tick, so a card dealt during this Tick starts at the
            // shoe this frame and moves from the next.
            if (_flying != null)
            {
                AdvanceFlight();
            }

            Queue.Tick(Time.deltaTime);
        }

        private PresentationQueue CreateQueue()
        {
            var queue = new PresentationQueue(0f, 0f);
            queue.EventShown += Show;
            return queue;
        }

        private void Show(RoundEvent roundEvent)
        {
            switch (roundEvent.Type)
            {
                case RoundEventType.HandsCleared:
                    ClearTable();
                    break;
                case RoundEventType.CardDealt:
                    DealCard(roundEvent);
                    break;
                case RoundEventType.HoleCardRevealed:
                    RevealHoleCard(roundEvent.Card);
                    break;
                case RoundEventType.HandSplit:
                    SplitHand(roundEvent.SeatIndex, roundEvent.HandIndex);
                    break;
            }
        }

        /// <summary>
        /// Сплит переносит последнюю карту исходной руки в новую руку места
        /// и сразу ставит её на точку раздачи этой руки.
        /// </summary>
        private void SplitHand(int seatIndex, int sourceHandIndex)
        {
            // Worked case: hand 0 holds two cards. The last one moves out and hand 0 keeps one, so
            // CountHands returns 1 and the moved card becomes hand 1 at slot 0.
            List<CardView> sourceCards = GetHandCards(seatIndex, sourceHandIndex);

            if (sourceCards.Count == 0)
            {
                return;
            }

            CardView moved = sourceCards[sourceCards.Count - 1];
            sourceCards.RemoveAt(sourceCards.Count - 1);

            int newHand = CountHands(seatIndex);
            GetHandCards(seatIndex, newHand).Add(moved);

            Transform anchor = GetAnchor(seatIndex, newHand);

            if (anchor != null)
            {
                moved.transform.SetPositionAndRotation(GetCardPosition(anchor, 0), anchor.rotation);
            }
        }

        private int CountHands(int seatIndex)
        {
            int count = 0;

            // Counts hands from 0 up to the first missing or empty one, so a gap stops the count.
            while (_cardsInHand.TryGetValue(MakeKey(seatIndex, count), out List<CardView> hand)
                && hand.Count > 0)
            {
                count++;
            }

            return count;
        }

        private void ClearTable()
        {
            // Летящую карту бросаем: пул заберёт её вместе с остальными.
            _flying = null;
            _pool.ReturnAll();
            _cardsInHand.Clear();
            // With the reference dropped, a reveal arriving after a clear is ignored.
            _holeCard = null;
        }

        private void DealCard(RoundEvent roundEvent)
        {
            Transform anchor = GetAnchor(roundEvent.SeatIndex, roundEvent.HandIndex);

            // Seats outside the table give a null anchor. The event is then skipped without taking
            // a card from the pool.
            if (anchor == null)
            {
                return;
            }

            List<CardView> hand = GetHandCards(roundEvent.SeatIndex, roundEvent.HandIndex);
            // Slot is the count before adding, so the first card of a hand gets slot 0.
            int slot = hand.Count;
            CardView view = _pool.Take();
            hand.Add(view);

            if (roundEvent.HasCard)
            {
                view.SetCard(roundEvent.Card.Rank, roundEvent.Card.Suit);
            }
            else
            {
                // Without a card value the view is left unset and remembered for RevealHoleCard.
                _holeCard = view;
            }

            // Закрытая карта ложится рубашкой вверх.
            Quaternion rotation = roundEvent.HasCard
                ? anchor.rotation
                : anchor.rotation * Quaternion.Euler(180f, 0f, 0f);

            StartFlight(view, anchor, slot, rotation);
        }

        private void RevealHoleCard(Card card)
        {
            if (_holeCard == null)
            {
                return;
            }

            _holeCard.SetCard(card.Rank, card.Suit);
            // Turned to the dealer anchor's rotation, the orientation face-up cards are dealt with
            // there.
            _holeCard.transform.rotation = _table.DealerAnchor.rotation;
            // A hole card still in flight lands face up too.
            if (_flying == _holeCard)
            {
                _flightRotation = _table.DealerAnchor.rotation;
            }

            _holeCard = null;
        }

        /// <summary>
        /// Прежняя карта, если ещё летит, сразу встаёт на место. При перемотке
        /// очереди новая карта тоже ставится сразу, без подлёта от шуза.
        /// </summary>
        private void StartFlight(CardView view, Transform anchor, int slot, Quaternion rotation)
        {
            // Snaps any card still in flight onto its target before the fields below are
            // overwritten.
            FinishFlight();

            _flightFrom = _table.ShoeAnchor.position;
            _flightTo = GetCardPosition(anchor, slot);
            _flightRotation = rotation;

            // While catching up, the card is placed at once and _flying stays null, because
            // FinishFlight has just cleared it.
            if (_queue.IsCatchingUp)
            {
                view.transform.SetPositionAndRotation(_flightTo, _flightRotation);
                return;
            }

            view.transform.SetPositionAndRotation(_flightFrom, _flightRotation);
            _flying = view;
            _flightProgress = 0f;
        }

        /// <summary>
        /// Каждая следующая карта руки сдвинута вбок и чуть приподнята, чтобы
        /// карты лежали веером и не прорастали друг в друга.
        /// </summary>
        private Vector3 GetCardPosition(Transform anchor, int slot)
        {
            // With the default step 0.03 and lift 0.003, slot 2 sits 0.06 along the anchor's right
            // and 0.009 above it.
            return anchor.position
                + anchor.right * (slot * _cardStep)
                + Vector3.up * ((slot + 1) * _cardLift);
        }

        private void AdvanceFlight()
        {
            // Each frame adds frame time divided by the duration, with the duration floored at
            // 0.01 s. With 0.35 s at 60 fps each frame adds about 0.048, so a flight lasts about
            // 21 frames. Only position is interpolated; rotation was set when the flight began.
            _flightProgress += Time.deltaTime / Mathf.Max(0.01f, _flightSeconds);

            if (_flightProgress >= 1f)
            {
                FinishFlight();
                return;
            }

            _flying.transform.position = Vector3.Lerp(_flightFrom, _flightTo, _flightProgress);
        }

        private void FinishFlight()
        {
            if (_flying == null)
            {
                return;
            }

            _flying.transform.SetPositionAndRotation(_flightTo, _flightRotation);
            _flying = null;
        }

        private Transform GetAnchor(int seatIndex, int handIndex)
        {
            if (seatIndex == DealerSeatIndex)
            {
                return _table.DealerAnchor;
            }

            if (seatIndex < 0 || seatIndex >= _table.SeatCount)
            {
                return null;
            }

            SeatView seat = _table.GetSeat(seatIndex);
            // Hand indexes past the seat's anchors are clamped: with two anchors, hand 3 is placed
            // on anchor 1.
            int clampedHand = Mathf.Clamp(handIndex, 0, seat.HandAnchors.Count - 1);
            return seat.GetHandAnchor(clampedHand);
        }

        private List<CardView> GetHandCards(int seatIndex, int handIndex)
        {
            int key = MakeKey(seatIndex, handIndex);
            List<CardView> cards;

            // Missing lists are created on request, so reading a hand with no cards adds an empty
            // entry.
            if (!_cardsInHand.TryGetValue(key, out cards))
            {
                cards = new List<CardView>(4);
                _cardsInHand[key] = cards;
            }

            return cards;
        }

        private static int MakeKey(int seatIndex, int handIndex)
        {
            // Seat 2, hand 1 gives 33; the dealer's -1 with hand 0 gives -16. Keys stay distinct
            // while hand indexes are 0 to 15.
            return (seatIndex * 16) + handIndex;
        }
    }
}
