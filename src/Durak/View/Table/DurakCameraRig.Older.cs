using Durak.Core.Client;
using Platform.View.Avatars;
using Platform.View.Viewpoints;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Камера за столом: обычного игрока усаживает на его место, зрителя оставляет над столом.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [RequireComponent(typeof(DurakTableView), typeof(DurakSeatFigures))]
    public sealed class DurakCameraRig : MonoBehaviour
    {
        /// <summary>Куда встают глаза внутри собранной фигуры: ось качания и падения головы.</summary>
        private const string EyeMountPath = "BodyYaw/CameraPitch";

        /// <summary>Насколько дальше центра стола точка, куда смотрит камера в покое, в метрах.</summary>
        [Header("Общее")]
        [Tooltip("Насколько дальше центра стола точка, куда смотрит камера в покое, в метрах.")]
        [SerializeField] private float _aimBeyondCenter;

        /// <summary>Расстояние от центра стола до глаз зрителя по горизонтали, в метрах.</summary>
        [Header("Зритель — над столом")]
        [Tooltip("Расстояние от центра стола до глаз зрителя по горизонтали, в метрах.")]
        [SerializeField, Min(0.3f)] private float _distance = 1.15f;

        /// <summary>Высота глаз зрителя над полом, в метрах.</summary>
        [Tooltip("Высота глаз зрителя над полом, в метрах.")]
        [SerializeField, Min(0.5f)] private float _eyeHeight = 1.6f;

        /// <summary>Где глаза сидящего относительно его корня в покое.</summary>
        [Header("Сидящий — в глазах персонажа")]
        [Tooltip("Где глаза относительно корня персонажа в позе покоя, в метрах: по ним считаются своя рука и кадр.")]
        [SerializeField] private Vector3 _restEyeOffset = new Vector3(-0.011f, 1.169f, 0.009f);

        /// <summary>Ближняя плоскость отсечения в глазах: прячет собственную голову изнутри.</summary>
        [Tooltip("Ближняя плоскость отсечения в глазах, в метрах: прячет собственную голову изнутри.")]
        [SerializeField, Min(0.01f)] private float _headNearClip = 0.15f;

        /// <summary>Вертикальный угол обзора камеры за столом, в градусах.</summary>
        [Tooltip("Вертикальный угол обзора камеры за столом, в градусах.")]
        [SerializeField, Range(20f, 90f)] private float _fieldOfView = 60f;

        private DurakTableView _table;
        private DurakSeatFigures _figures;
        private IDurakTableSource _source;

        private Camera _camera;
        /// <summary>
        /// Saved when the main camera is borrowed and put back on release, so the scene gets its
        /// camera exactly as it was.
        /// </summary>
        private Transform _savedParent;
        private Vector3 _savedPosition;
        private Quaternion _savedRotation;
        private float _savedFieldOfView;
        private float _savedNearClip;

        /// <summary>За чьими глазами сейчас смотрит камера, если за них; иначе null.</summary>
        private Transform _mountedFigure;

        /// <summary>Точка глаз смонтированной фигуры: камера встаёт на неё каждый кадр.</summary>
        private Transform _eyeMount;

        /// <summary>Фигура, за глазами которой не вышло: повторно её не пробуем.</summary>
        private Transform _failedFigure;
        private SeatLookInput _look;
        private AvatarGaze _gaze;

        /// <summary>
        /// Взгляд своего сидящего персонажа, пока камера в его глазах; иначе null.
        /// </summary>
        public SeatLookInput Look => _mountedFigure != null ? _look : null;

        /// <summary>На сколько градусов взгляд сидящего смотрит ниже горизонта.</summary>
        public float RestPitchDegrees => RestPitch();

        /// <summary>Глаза в покое в мировых координатах: точка и взгляд.</summary>
        private Pose ViewPose
        {
            get
            {
                Pose local = LocalRestView();
                return new Pose(
                    transform.TransformPoint(local.position),
                    transform.rotation * local.rotation);
            }
        }

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _figures = GetComponent<DurakSeatFigures>();
            _source = GetComponent<IDurakTableSource>();
        }

        private void OnEnable()
        {
            _table.LayoutChanged += Apply;
            _source.ClientStateChanged += Apply;
            ViewpointTour.Ended += ApplyAfterTour;
        }

        private void OnDisable()
        {
            _table.LayoutChanged -= Apply;
            _source.ClientStateChanged -= Apply;
            ViewpointTour.Ended -= ApplyAfterTour;
            Release();
        }

        /// <summary>
        /// После тура по точкам обзора камера возвращается за стол; в глазах сидящего
        /// восстанавливаются его угол обзора и ближняя плоскость.
        /// </summary>
        private void ApplyAfterTour()
        {
            Apply();
            if (_eyeMount != null)
            {
                _camera.fieldOfView = _fieldOfView;
                _camera.nearClipPlane = _headNearClip;
            }
        }

        // Позже анимации: она уводит кости, и камера должна встать уже на них.
        private void LateUpdate()
        {
            // Viewer -1 means a spectator. A figure that already failed is skipped in
            // TryMountEyes, so this retry runs once per figure, not every frame with an error.
            if (_camera != null && _table.Viewer != -1 && _mountedFigure == null)
                TryMountEyes();   // фигура могла собраться уже после расклада

            // The camera follows the eye bone each frame after animation, so head pitch and yaw
            // from look input move the view.
            if (_eyeMount != null)
                _camera.transform.SetPositionAndRotation(_eyeMount.position, _eyeMount.rotation);
        }

        private void Apply()
        {
            // With no client state or no seats there is nothing to show, so the camera goes back
            // to where it was borrowed from.
            if (_source.ClientState is null || _table.SeatCount == 0)
            {
                Release();
                return;
            }

            // Borrowing happens only once. Later calls reuse the same camera, so the saved pose
            // stays the one from before the table.
            if (_camera == null && !TryBorrow())
                return;

            if (_table.Viewer == -1)
                ShowOverTable();
            else if (_mountedFigure != _figures.FigureAt(_table.Viewer))
            {
                Unmount();
                TryMountEyes();
            }
        }

        /// <summary>Точка и взгляд в покое, в системе стола.</summary>
        private Pose LocalRestView()
        {
            int count = _table.SeatCount;
            // Both branches give the resting eye in table space. The spectator looks from the seat
            // 0 side of a unit circle, scaled by _distance. The seated player looks from their own
            // chair.
            return _table.Viewer == -1
                ? DurakTableLayout.HeadView(
                    DurakTableLayout.OnCircle(0, -1, count, 1f),
                    _distance, _eyeHeight, _table.TableHeight, _aimBeyondCenter)
                : DurakTableLayout.SeatedEyeView(
                    DurakTableLayout.SeatedPose(_table.Viewer, _table.Viewer, count,
                        _table.ChairRadius, _figures.OffsetFromChair),
                    _restEyeOffset, _table.TableHeight, _aimBeyondCenter);
        }

        private void ShowOverTable()
        {
            Unmount();
            Pose pose = ViewPose;
            _camera.transform.SetPositionAndRotation(pose.position, pose.rotation);
            _camera.fieldOfView = _fieldOfView;
            // Above the table the scene's own near plane comes back, because the short head clip
            // is only needed inside a head.
            _camera.nearClipPlane = _savedNearClip;
        }

        private void TryMountEyes()
        {
            Transform figure = _figures.FigureAt(_table.Viewer);
            if (figure == null || figure == _failedFigure)
                return;

            // All three parts must be present. Without the mount there is nowhere to put the
            // camera, and without look or gaze the head would not follow input.
            Transform mount = figure.Find(EyeMountPath);
            _look = figure.GetComponent<SeatLookInput>();
            _gaze = figure.GetComponent<AvatarGaze>();

            if (mount == null || _look == null || _gaze == null)
            {
                Debug.LogError(
                    $"{nameof(DurakCameraRig)}: у своего персонажа нет " +
                    $"{EyeMountPath}, {nameof(SeatLookInput)} или {nameof(AvatarGaze)} " +
                    "— камера в глаза не встанет.", figure);
                // Remembered so that LateUpdate does not log the same error every frame. The mark
                // is cleared only in Release.
                _failedFigure = figure;
                return;
            }

            _eyeMount = mount;
            _camera.transform.SetPositionAndRotation(mount.position, mount.rotation);
            _camera.fieldOfView = _fieldOfView;
            _camera.nearClipPlane = _headNearClip;

            // While mounted, gaze is driven by look input and starts from the rest pitch, so the
            // first frame matches the computed rest view.
            _gaze.IsControlled = true;
            _look.UseButtonLook(RestPitch(), true);
            _mountedFigure = figure;
        }

        /// <summary>Наклон взгляда в покое ниже горизонта, в градусах.</summary>
        private float RestPitch()
        {
            Vector3 gaze = LocalRestView().rotation * Vector3.forward;
            // A forward vector pointing down has a negative y, so asin(-y) is positive below the
            // horizon. For example, y = -0.5 gives 30 degrees.
            return Mathf.Asin(-gaze.y) * Mathf.Rad2Deg;
        }

        private void Unmount()
        {
            if (_mountedFigure == null)
                return;

            // Control goes back to cursor look before the references are dropped, so the figure is
            // not left in seated mode.
            _gaze.IsControlled = false;
            _look.UseCursorLook();
            _eyeMount = null;
            _mountedFigure = null;
            _look = null;
            _gaze = null;
        }

        private bool TryBorrow()
        {
            _camera = Camera.main;
            if (_camera == null)
            {
                Debug.LogError($"{nameof(DurakCameraRig)}: в сцене нет главной камеры — стол не показать.", this);
                return false;
            }

            _savedParent = _camera.transform.parent;
            _savedPosition = _camera.transform.position;
            _savedRotation = _camera.transform.rotation;
            _savedFieldOfView = _camera.fieldOfView;
            _savedNearClip = _camera.nearClipPlane;

            // Unparenting with world position kept means the table rig moves the camera in world
            // space, and nothing the camera was parented to pulls it along.
            _camera.transform.SetParent(null, true);
            return true;
        }

        private void Release()
        {
            Unmount();

            if (_camera == null)
                return;

            _camera.transform.SetParent(_savedParent, true);
            _camera.transform.SetPositionAndRotation(_savedPosition, _savedRotation);
            _camera.fieldOfView = _savedFieldOfView;
            _camera.nearClipPlane = _savedNearClip;
            _camera = null;
            // Clearing this lets a figure that failed before be tried again after the next borrow.
            _failedFigure = null;
        }
    }
}
