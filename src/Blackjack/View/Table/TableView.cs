/*
 * Builds and keeps up the table's layout: a dealer anchor with shoe and discard anchors, seat
 * objects placed along an arc, and figures at the dealer and at each seat. Rebuild computes the
 * arc radius through TableLayout, creates missing anchors and seats, deactivates surplus seats,
 * then places and builds the active ones. Generated objects are kept in hidden serialized fields,
 * so later rebuilds reuse them instead of making new ones. When the object has an ITableSeating
 * component, the table follows its seat count and shows figures only on occupied seats.
 */
using System;
using System.Collections.Generic;
using Platform.Core.Seats;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Стол одним объектом: места по дуге, TableFigures на каждом месте, якоря
    /// дилера. Раскладка чистая — TableLayout; стол достаточно построить.
    /// </summary>
    public sealed class TableView : MonoBehaviour
    {
        /// <summary>
        /// The Range only limits the inspector; Rebuild accepts any count of at least one,
        /// including a count taken from the seating component.
        /// </summary>
        [Header("Рассадка")]
        [SerializeField, Range(1, 5)]
        private int _seatCount = 5;

        /// <summary>
        /// Spacing, minimum radius and arc degrees all go to TableLayout.GetRadius, which sizes the
        /// arc for the current seat count.
        /// </summary>
        [SerializeField] private float _minSeatSpacing = 0.9f;
        [SerializeField] private float _minRadius = 1.6f;

        [SerializeField, Range(60f, 240f)]
        private float _arcDegrees = 160f;

        /// <summary>
        /// Max hands, bet box distance and hand spacing are passed unchanged to each
        /// SeatView.Build.
        /// </summary>
        [Header("Места")]
        [SerializeField, Range(1, 4)] private int _maxHandsPerSeat = 4;

        [SerializeField] private float _betBoxDistance = 0.25f;

        /// <summary>Отступ ставки одной руки от другой при сплите.</summary>
        [SerializeField] private float _handSpacing = 0.22f;

        [Header("Болванки")]
        [SerializeField] private TableFigures _figures = new TableFigures();

        [Header("Якоря дилера")]
        [SerializeField] private Vector3 _dealerOffset = Vector3.zero;
        [SerializeField] private Vector3 _shoeOffset = new Vector3(0.45f, 0f, -0.15f);
        [SerializeField] private Vector3 _discardOffset = new Vector3(-0.45f, 0f, -0.15f);

        /// <summary>
        /// These hidden fields hold objects the table created itself; because they are serialized,
        /// EnsureRoots and EnsureSeats find and reuse them instead of duplicating them.
        /// </summary>
        [SerializeField, HideInInspector] private Transform _seatRoot;

        [SerializeField, HideInInspector] private Transform _dealerAnchor;

        /// <summary>Откуда уходит карта к игроку: башмак.</summary>
        [SerializeField, HideInInspector] private Transform _shoeAnchor;

        /// <summary>Куда падают сыгранные карты: отбой.</summary>
        [SerializeField, HideInInspector] private Transform _discardAnchor;

        /// <summary>
        /// This list can hold more seats than _seatCount, because lowering the count deactivates
        /// the extras instead of destroying them.
        /// </summary>
        [SerializeField, HideInInspector] private List<SeatView> _seats = new List<SeatView>();

        /// <summary>
        /// Awake looks this up; it stays null when the object has no seating component, and then
        /// the table never follows seating.
        /// </summary>
        [NonSerialized] private ITableSeating _seating;

        /// <summary>Мест построено сейчас.</summary>
        public int SeatCount => _seatCount;

        /// <summary>Радиус дуги мест, м: рассчитан по числу мест, шагу между ними и дуге.</summary>
        public float Radius { get; private set; }

        /// <summary>Места — порядок по индексу.</summary>
        public IReadOnlyList<SeatView> Seats => _seats;

        /// <summary>Якорь дилера: карты дилера ложатся рядом.</summary>
        public Transform DealerAnchor => _dealerAnchor;

        /// <summary>Башмак: откуда дилер берёт карты.</summary>
        public Transform ShoeAnchor => _shoeAnchor;

        /// <summary>Стопка сыгранных карт.</summary>
        public Transform DiscardAnchor => _discardAnchor;

        /// <summary>Перестраивает стол: радиус, якоря, места и болванки.</summary>
        public void Rebuild(int seatCount)
        {
            if (seatCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(seatCount), seatCount, "За столом должно быть хотя бы одно место.");
            }

            _seatCount = seatCount;
            Radius = TableLayout.GetRadius(seatCount, _minSeatSpacing, _minRadius, _arcDegrees);

            // EnsureRoots must run before EnsureSeats because new seats are parented under
            // _seatRoot, and the radius set above is used by PlaceSeats.
            EnsureRoots();
            EnsureSeats(seatCount);
            PlaceSeats(seatCount);
        }

        /// <summary>Место по индексу.</summary>
        public SeatView GetSeat(int seatIndex)
        {
            // The bound is _seatCount, not the list size, so inactive surplus seats count as out
            // of range.
            if (seatIndex < 0 || seatIndex >= _seatCount)
            {
                throw new ArgumentOutOfRangeException(nameof(seatIndex), seatIndex, $"За столом мест {_seatCount}.");
            }

            return _seats[seatIndex];
        }

        private void Awake()
        {
            _seating = GetComponent<ITableSeating>();
            // Awake runs before OnEnable, so _seating is already set when OnEnable subscribes; the
            // table is first built from the serialized count.
            Rebuild(_seatCount);
        }

        // В редакторе раскладка следует за настройками без входа в Play.
        private void OnValidate()
        {
            // Nothing is created here: inspector edits are ignored until a rebuild has produced
            // the seats and the seat root.
            if (_seats == null || _seats.Count == 0 || _seatRoot == null)
            {
                return;
            }

            Radius = TableLayout.GetRadius(_seatCount, _minSeatSpacing, _minRadius, _arcDegrees);
            // Only seats below _seatCount are moved, and figures are repositioned rather than
            // placed; SeatView.Build is not called.
            for (int i = 0; i < _seats.Count && i < _seatCount; i++)
            {
                if (_seats[i] == null)
                {
                    continue;
                }

                Vector3 offset = TableLayout.GetSeatOffset(i, _seatCount, Radius, _arcDegrees);
                Transform seat = _seats[i].transform;
                seat.localPosition = offset;
                seat.localRotation = TableLayout.GetSeatRotation(offset);
                _figures.Reposition(seat, isDealer: false);
            }

            _figures.Reposition(_dealerAnchor, isDealer: true);
        }

        // Стол следит за рассадкой: сменилось число мест — перестраивается,
        // болванки видны только на занятых местах.
        private void OnEnable()
        {
            if (_seating == null)
            {
                return;
            }

            _seating.SeatsChanged += FollowSeating;
            // This runs once right away so the table matches the seating without waiting for the
            // first change event.
            FollowSeating();
        }

        private void OnDisable()
        {
            if (_seating != null)
            {
                _seating.SeatsChanged -= FollowSeating;
            }
        }

        private void FollowSeating()
        {
            int capacity = _seating.SeatCount;
            // A capacity below one is ignored, since Rebuild would throw on it, and an unchanged
            // capacity skips the rebuild; going from 5 to 3 rebuilds and leaves seats 3 and 4
            // inactive.
            if (capacity >= 1 && capacity != _seatCount)
            {
                Rebuild(capacity);
            }

            ShowOccupiedSeatsOnly();
        }

        /// <summary>Болванка видна только на занятом месте.</summary>
        private void ShowOccupiedSeatsOnly()
        {
            // The loop covers every seat in the list, including inactive surplus seats, and asks
            // the seating about each index.
            for (int seat = 0; seat < _seats.Count; seat++)
            {
                Transform figure = _seats[seat] == null ? null : _seats[seat].transform.Find("Figure");
                if (figure != null)
                {
                    figure.gameObject.SetActive(_seating.GetOccupancy(seat) != SeatOccupancy.Empty);
                }
            }
        }

        private void EnsureRoots()
        {
            if (_seatRoot == null)
            {
                _seatRoot = CreateAnchor("Seats", transform);
            }

            // Shoe and discard are created only together with a new dealer anchor, as its
            // children, so they move with it.
            if (_dealerAnchor == null)
            {
                _dealerAnchor = CreateAnchor("Dealer", transform);
                _shoeAnchor = CreateAnchor("Shoe", _dealerAnchor);
                _discardAnchor = CreateAnchor("Discard", _dealerAnchor);
            }

            // Offsets are applied again on every rebuild, so inspector changes take effect at the
            // next Rebuild.
            _dealerAnchor.localPosition = _dealerOffset;
            _shoeAnchor.localPosition = _shoeOffset;
            _discardAnchor.localPosition = _discardOffset;

            _figures.PlaceAtDealer(_dealerAnchor);
        }

        private void EnsureSeats(int seatCount)
        {
            // The list only grows, and names use the current count, so a seat added when three
            // exist is named Seat_3.
            while (_seats.Count < seatCount)
            {
                Transform seat = CreateAnchor($"Seat_{_seats.Count}", _seatRoot);
                _seats.Add(seat.gameObject.AddComponent<SeatView>());
            }

            for (int i = 0; i < _seats.Count; i++)
            {
                _seats[i].gameObject.SetActive(i < seatCount);
            }
        }

        private void PlaceSeats(int seatCount)
        {
            for (int i = 0; i < seatCount; i++)
            {
                Vector3 offset = TableLayout.GetSeatOffset(i, seatCount, Radius, _arcDegrees);
                Transform seat = _seats[i].transform;
                seat.localPosition = offset;
                seat.localRotation = TableLayout.GetSeatRotation(offset);

                // Build runs for every active seat on every rebuild, not only for seats created
                // just now.
                _seats[i].Build(i, _maxHandsPerSeat, _betBoxDistance, _handSpacing);
                _figures.PlaceAtSeat(seat);
            }
        }

        private static Transform CreateAnchor(string anchorName, Transform parent)
        {
            Transform anchor = new GameObject(anchorName).transform;
            // With worldPositionStays false, the new anchor sits at its parent's origin with
            // identity local rotation.
            anchor.SetParent(parent, false);
            return anchor;
        }
    }
}
