/*
 * Seats are placed on a circle around the table relative to the viewer, and chairs and camera
 * views are built from that placement. The static helpers turn a seat index into an angle, a
 * table-local position and rotation, a seated pose, and eye poses that look slightly past the
 * table centre. DurakTableView keeps six pooled chairs and rebuilds their layout when seating or
 * client state changes, but only if the seat count or the viewer's seat differs from the last
 * layout; it then raises LayoutChanged. Table height is measured lazily from the renderer bounds
 * of the table model.
 */
using System;
using UnityEngine;

namespace Durak.View.Table
{
    public static class DurakTableLayout
    {
        /// <summary>Зритель без места за столом.</summary>
        public const int NoViewer = -1;

        /// <summary>
        /// Угол места в градусах: место зрителя — −90° (ближний край),
        /// остальные места — равномерно по кругу от него.
        /// </summary>
        public static float SeatAngle(int seat, int viewer, int seatCount)
        {
            // Both seat and viewer must be inside the table; a spectator passes NoViewer.
            if (seatCount < 1 || seat < 0 || seat >= seatCount)
            {
                throw new ArgumentOutOfRangeException(nameof(seat), seat,
                                                      $"За столом {seatCount} мест.");
            }
            if (viewer != NoViewer && (viewer < 0 || viewer >= seatCount))
            {
                throw new ArgumentOutOfRangeException(nameof(viewer), viewer,
                                                      $"За столом {seatCount} мест.");
            }
            int leftPlaces = viewer == NoViewer ? 0 : viewer;
            // The viewer's seat always gets offset 0 and angle -90, the near edge; a spectator is
            // treated as seat 0. With 4 seats and viewer 1: seat 1 gives -90, seat 2 gives -180
            // and seat 0 gives -360, so seat numbers run around to the viewer's left.
            int offsetFromCorner = (seat - leftPlaces + seatCount) % seatCount;
            return -90f - offsetFromCorner * 360f / seatCount;
        }

        /// <summary>Точка на окружности, в локальных координатах стола; +z — дальний край.</summary>
        public static Vector3 OnCircle(int seat, int viewer, int seatCount, float radius)
        {
            float angle = SeatAngle(seat, viewer, seatCount) * Mathf.Deg2Rad;
            // x = cos and z = sin, so -90 degrees gives (0, 0, -radius), the near edge on local
            // -z.
            return new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
        }

        /// <summary>Поворот места лицом к центру стола.</summary>
        public static Quaternion FacingCenter(int seat, int viewer, int seatCount)
        {
            // Looks from the seat toward the origin; radius 1 is enough because only the direction
            // matters.
            return Quaternion.LookRotation(-OnCircle(seat, viewer, seatCount, 1f), Vector3.up);
        }

        /// <summary>Место и поворот сидящего по рассадке, в локальных координатах стола.</summary>
        public static Pose SeatedPose(int seat, int viewer, int seatCount,
                                      float chairRadius, Vector3 offsetFromChair)
        {
            var rotation = FacingCenter(seat, viewer, seatCount);
            // The offset is rotated into the seat's frame, so its +z moves the sitter toward the
            // table centre.
            return new Pose(OnCircle(seat, viewer, seatCount, chairRadius)
                            + rotation * offsetFromChair, rotation);
        }

        /// <summary>Взгляд сидящего: от глаз к точке чуть за центром стола.</summary>
        public static Pose SeatedEyeView(Pose seated, Vector3 eyeOffset,
                                         float tableHeight, float aimBeyondCenter)
        {
            var eye = seated.position + seated.rotation * eyeOffset;
            // Horizontal direction from the centre out to the seat; height is dropped so the aim
            // stays level.
            var awayFromCenter = new Vector3(seated.position.x, 0f, seated.position.z).normalized;
            // Aims at table height, aimBeyondCenter metres past the centre on the far side from
            // the seat.
            var aim = Vector3.up * tableHeight - awayFromCenter * aimBeyondCenter;
            return new Pose(eye, Quaternion.LookRotation(aim - eye, Vector3.up));
        }

        /// <summary>Взгляд с головы зрителя: от места к центру, немного за столом.</summary>
        public static Pose HeadView(Vector3 seatDirection, float distance,
                                    float eyeHeight, float tableHeight, float aimBeyondCenter)
        {
            var awayFromCenter = new Vector3(seatDirection.x, 0f, seatDirection.z).normalized;
            // Unlike SeatedEyeView, the eye is placed from the direction alone, distance metres
            // out and eyeHeight up.
            var eye = awayFromCenter * distance + Vector3.up * eyeHeight;
            var aim = Vector3.up * tableHeight - awayFromCenter * aimBeyondCenter;
            return new Pose(eye, Quaternion.LookRotation(aim - eye, Vector3.up));
        }
    }

    /// <summary>
    /// Стол и кресла по кругу: места расставлены относительно зрителя,
    /// высота столешницы измеряется по модели стола.
    /// </summary>
    public sealed class DurakTableView : MonoBehaviour
    {
        [Tooltip("Модель кресла места.")]
        [SerializeField] private GameObject _chairModel;
        [Tooltip("Модель стола: высота столешницы берётся по верху её габаритов.")]
        [SerializeField] private Transform _tableModel;
        [Tooltip("Масштаб кресла: сиденье подогнано под низ таза сидящего персонажа.")]
        [SerializeField, Min(0.1f)] private float _chairScale = 0.7f;
        [Tooltip("Расстояние от центра стола до кресла, в метрах.")]
        [SerializeField, Min(0.5f)] private float _chairRadius = 1.32f;

        /// <summary>Рассадка или место зрителя изменились.</summary>
        public event Action LayoutChanged;

        public int SeatCount => _seating.SeatCount;
        public float ChairRadius => _chairRadius;

        /// <summary>
        /// NaN marks "not measured yet" for the lazy TableHeight getter.
        /// </summary>
        private float _tableHeight = float.NaN;
        /// <summary>
        /// Always six chairs; seats beyond the current count are hidden rather than destroyed.
        /// </summary>
        private readonly Transform[] _chairs = new Transform[6];
        /// <summary>
        /// -1 never equals a seat count, so the first Rebuild always lays out the chairs.
        /// </summary>
        private int _laidSeats = -1;
        private ITableSeating _seating;
        private ILocalSeat _localSeat;
        private IDurakTableSource _source;

        /// <summary>Место зрителя в круге; без места за столом — <see cref="DurakTableLayout.NoViewer"/>.</summary>
        public int Viewer { get; private set; } = DurakTableLayout.NoViewer;

        /// <summary>Высота столешницы над уровнем пола, по верху модели стола.</summary>
        public float TableHeight
        {
            get
            {
                // Measured on first read and cached, so later movement of the table model is not
                // reflected.
                if (float.IsNaN(_tableHeight)) { _tableHeight = MeasureTableHeight(); }
                return _tableHeight;
            }
        }

        public Vector3 TableCenter => transform.TransformPoint(new Vector3(0f, TableHeight, 0f));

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
            // Laid out at once on enable, without waiting for the first change event.
            Rebuild();
        }

        private void OnDisable()
        {
            _seating.SeatsChanged -= Rebuild;
            _source.ClientStateChanged -= Rebuild;
        }

        /// <summary>Мировая точка места <paramref name="seat"/> на окружности радиуса <paramref name="radius"/>.</summary>
        public Vector3 SeatPoint(int seat, float radius)
        {
            return transform.TransformPoint(DurakTableLayout.OnCircle(seat, Viewer, SeatCount, radius));
        }

        private float MeasureTableHeight()
        {
            var renderers = _tableModel != null
                ? _tableModel.GetComponentsInChildren<Renderer>()
                : new Renderer[0];
            if (renderers.Length == 0)
            {
                throw new InvalidOperationException(
                    "DurakTableView: модель стола не задана или пуста — класть карты не на что.");
            }
            // Takes the highest world-space top among all renderers and returns it relative to the
            // table root's y.
            float top = renderers[0].bounds.max.y;
            for (int i = 1; i < renderers.Length; i++) { top = Mathf.Max(top, renderers[i].bounds.max.y); }
            return top - transform.position.y;
        }

        private void Rebuild()
        {
            int seats = _seating.SeatCount;
            int local = _localSeat.LocalSeatIndex;
            // A local seat outside the table range counts as a spectator.
            int viewer = local >= 0 && local < seats ? local : DurakTableLayout.NoViewer;
            // Both events call this, so a state change that keeps the seat count and viewer skips
            // the relayout and the event.
            if (seats == _laidSeats && viewer == Viewer) { return; }
            _laidSeats = seats;
            Viewer = viewer;
            for (int seat = 0; seat < _chairs.Length; seat++)
            {
                // Chairs past the current seat count are deactivated.
                bool occupied = seat < seats;
                _chairs[seat].gameObject.SetActive(occupied);
                if (!occupied) { continue; }
                _chairs[seat].localPosition = DurakTableLayout.OnCircle(seat, Viewer, seats, _chairRadius);
                _chairs[seat].localRotation = DurakTableLayout.FacingCenter(seat, Viewer, seats);
            }
            // Listeners hear only real layout changes, after the chairs are in place.
            LayoutChanged?.Invoke();
        }

        private void CreateChairs()
        {
            var root = new GameObject("Chairs").transform;
            root.SetParent(transform, false);
            if (_chairModel == null)
            {
                Debug.LogError("DurakTableView: модель кресла не задана — места будут без кресел.", this);
            }
            for (int seat = 0; seat < _chairs.Length; seat++)
            {
                _chairs[seat] = _chairModel != null
                    ? Instantiate(_chairModel).transform
                    : new GameObject().transform;
                _chairs[seat].name = $"Seat {seat}";
                // Scale is set before SetParent with worldPositionStays false, so it stays as the
                // local scale under the root.
                _chairs[seat].localScale = Vector3.one * _chairScale;
                _chairs[seat].SetParent(root, false);
            }
        }
    }
}
