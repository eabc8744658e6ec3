using System;
using Durak.Core.Client;
using Platform.Core.Seats;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// The one place that knows the seating geometry in the scene — chair positions and facings, the
    /// table top's height. The circle's center is the table transform's origin, and everything is
    /// rotated so that the local player sits at the most-south place (angle -90°).
    /// </summary>
    public sealed class DurakTableView : MonoBehaviour
    {
        [Tooltip("Расстояние от центра стола до кресла, в метрах.")]
        [SerializeField, Min(0.5f)] private float _chairRadius = 1.32f;
        [Tooltip("Модель кресла места; временная, до персонажей.")]
        [SerializeField] private GameObject _chairModel;
        [Tooltip("Модель стола: высота столешницы берётся по верху её габаритов.")]
        [SerializeField] private Transform _tableModel;
        [Tooltip("Масштаб кресла.")]
        [SerializeField, Min(0.1f)] private float _chairScale = 0.7f;
        private ITableSeating _seating;
        private ILocalSeat _localSeat;
        private IDurakTableSource _source;
        private float _tableHeight = float.NaN;
        /// <summary>
        /// Six slots are the most chairs the table lays out; seats past six get no chair.
        /// </summary>
        private readonly Transform[] _chairs = new Transform[6];

        public int Viewer { get; private set; } = DurakTableLayout.NoViewer;
        /// <summary>
        /// -1 matches no real seat count, so the first Rebuild always lays out the chairs.
        /// </summary>
        private int _laidSeats = -1;

        public event Action LayoutChanged;

        public int SeatCount => _seating.SeatCount;
        public float ChairRadius => _chairRadius;

        /// <summary>The table top's height above the table transform, measured on first use.</summary>
        public float TableHeight
        {
            get
            {
                // NaN marks the height as not yet measured; measuring waits for first use, and a
                // missing model throws there, not in Awake.
                if (float.IsNaN(_tableHeight))
                {
                    _tableHeight = MeasureTableHeight();
                }
                return _tableHeight;
            }
        }

        /// <summary>The point on the table top above the transform's origin, in world space.</summary>
        public Vector3 TableCenter => transform.TransformPoint(new Vector3(0, TableHeight, 0));

        private void Awake()
        {
            _seating = GetComponent<ITableSeating>();
            _localSeat = GetComponent<ILocalSeat>();
            _source = GetComponent<IDurakTableSource>();
            CreateChairs();
        }

        private void OnEnable()
        {
            _seating.SeatsChanged += Rebuild;
            _source.ClientStateChanged += Rebuild;
            // Runs on enable as well, so chairs are placed before any change event arrives.
            Rebuild();
        }

        private void OnDisable()
        {
            _seating.SeatsChanged -= Rebuild;
            _source.ClientStateChanged -= Rebuild;
        }

        /// <summary>One seat's position on the circle at the given distance from the table center, in world space.</summary>
        public Vector3 SeatPoint(int seat, float radius)
            => transform.TransformPoint(DurakTableLayout.OnCircle(seat, Viewer, SeatCount, radius));

        /// <summary>
        /// The table top's height above the table transform: max over the model's renderers of their
        /// world-Y maximum, minus this transform's world Y.
        /// </summary>
        private float MeasureTableHeight()
        {
            Renderer[] renderers = _tableModel != null ? _tableModel.GetComponentsInChildren<Renderer>() : new Renderer[0];
            if (renderers.Length == 0)
            {
                throw new InvalidOperationException("DurakTableView: модель стола не задана или пуста — класть карты не на что.");
            }
            float top = renderers[0].bounds.max.y;
            for (int index = 1; index < renderers.Length; index++)
            {
                top = Mathf.Max(top, renderers[index].bounds.max.y);
            }
            // Bounds are in world space, so the table's own world Y is subtracted to give a height
            // relative to this transform.
            return top - transform.position.y;
        }

        /// <summary>Moves and faces the chairs for the current seat count and viewer. Runs again when the seats or the state change.</summary>
        private void Rebuild()
        {
            int seats = _seating.SeatCount;
            int local = _localSeat.LocalSeatIndex;
            // A local seat outside the current count, after the table shrinks for example, falls
            // back to no viewer.
            int viewer = local >= 0 && local < seats ? local : DurakTableLayout.NoViewer;
            // Repeated state updates that change neither the seat count nor the viewer leave the
            // chairs and listeners alone.
            if (seats == _laidSeats && viewer == Viewer)
            {
                return;
            }
            _laidSeats = seats;
            Viewer = viewer;
            for (int index = 0; index < _chairs.Length; index++)
            {
                bool occupied = index < seats;
                _chairs[index].gameObject.SetActive(occupied);
                if (occupied)
                {
                    _chairs[index].localPosition = DurakTableLayout.OnCircle(index, Viewer, seats, _chairRadius);
                    _chairs[index].localRotation = DurakTableLayout.FacingCenter(index, Viewer, seats);
                }
            }
            LayoutChanged?.Invoke();
        }

        /// <summary>Six fixed chair slots; seats around the circle for the current count.</summary>
        private void CreateChairs()
        {
            Transform root = new GameObject("Chairs").transform;
            root.SetParent(transform, false);
            if (_chairModel == null)
            {
                Debug.LogError("DurakTableView: модель кресла не задана — места будут без кресел.", this);
            }
            for (int index = 0; index < _chairs.Length; index++)
            {
                // Without a model an empty object stands in, so slot indices stay valid.
                _chairs[index] = _chairModel != null ? Instantiate(_chairModel).transform : new GameObject().transform;
                _chairs[index].name = $"Seat {index}";
                _chairs[index].localScale = Vector3.one * _chairScale;
                // SetParent with worldPositionStays false keeps the scale set above as a local
                // scale.
                _chairs[index].SetParent(root, false);
            }
        }
    }
}
