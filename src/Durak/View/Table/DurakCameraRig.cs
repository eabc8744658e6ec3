/*
 * Takes over the scene's main camera while a game with seats is shown, and puts it back
 * afterwards. Layout, client-state, follower and viewpoint-tour events all lead into Apply. Apply
 * releases the camera when there is no state or no seats, borrows it when needed, places it over
 * the table for a spectator, or mounts it in the eyes of the viewer's figure. Once mounted,
 * LateUpdate copies the eye transform to the camera every frame, and the figure's gaze belongs to
 * the player's look input until Unmount hands it back.
 */
using Durak.Core.Client;
using Platform.View;
using Platform.View.Avatars;
using Platform.View.Viewpoints;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Главная камера за столом. Зритель без места смотрит над столом с
    /// высоты головы; сидящий игрок — из глаз своего персонажа, и его
    /// взглядом тогда управляет ввод, а не стол. Камера берётся у сцены
    /// на время партии и возвращается как была.
    /// </summary>
    [DefaultExecutionOrder(1000)] // после позы и взгляда сидящего
    [RequireComponent(typeof(DurakTableView), typeof(DurakSeatFigures))]
    public sealed class DurakCameraRig : MonoBehaviour
    {
        /// <summary>
        /// Child path searched under the viewer's figure; the camera follows this transform while
        /// mounted.
        /// </summary>
        private const string EyeMountPath = "BodyYaw/CameraPitch";

        [Header("Зритель — над столом")]
        [Tooltip("Расстояние от центра стола до глаз зрителя по горизонтали, в метрах.")]
        [SerializeField, Min(0.3f)] private float _distance = 1.15f;

        [Tooltip("Высота глаз зрителя над полом, в метрах.")]
        [SerializeField, Min(0.5f)] private float _eyeHeight = 1.6f;

        [Header("Общее")]
        [Tooltip("Насколько дальше центра стола точка, куда смотрит камера в покое, в метрах.")]
        [SerializeField] private float _aimBeyondCenter;

        [Header("Сидящий — в глазах персонажа")]
        [Tooltip("Где глаза относительно корня персонажа в позе покоя, в метрах: по ним считаются своя рука и кадр.")]
        [SerializeField] private Vector3 _restEyeOffset = new Vector3(-0.011f, 1.169f, 0.009f);

        [Tooltip("Ближняя плоскость отсечения в глазах, в метрах: прячет собственную голову изнутри.")]
        [SerializeField, Min(0.01f)] private float _headNearClip = 0.15f;

        [Tooltip("Вертикальный угол обзора камеры за столом, в градусах.")]
        [SerializeField, Range(20f, 90f)] private float _fieldOfView = 60f;

        private DurakTableView _table;
        private DurakSeatFigures _figures;
        private IDurakTableSource _source;
        /// <summary>
        /// Optional, and may be null; its Moved event is subscribed only when it exists.
        /// </summary>
        private TableSpotFollower _follower;

        private Camera _camera;
        /// <summary>
        /// Captured on each borrow in TryBorrow and written back in Release.
        /// </summary>
        private Transform _savedParent;
        private Vector3 _savedPosition;
        private Quaternion _savedRotation;
        private float _savedFieldOfView;
        private float _savedNearClip;

        private Transform _mountedFigure; // в чьих глазах сейчас камера; null — ни в чьих
        private Transform _eyeMount; // не null — камера сейчас В ГЛАЗАХ персонажа
        private Transform _failedFigure; // чью фигуру не смогли оснастить — больше не пробовать
        private SeatLookInput _look;
        private AvatarGaze _gaze;

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _figures = GetComponent<DurakSeatFigures>();
            _source = GetComponent<IDurakTableSource>();
            _follower = GetComponent<TableSpotFollower>();
        }

        private void OnEnable()
        {
            _table.LayoutChanged += Apply;
            _source.ClientStateChanged += Apply;
            ViewpointTour.Ended += ApplyAfterTour;
            if (_follower != null) _follower.Moved += Apply;
        }

        private void OnDisable()
        {
            _table.LayoutChanged -= Apply;
            _source.ClientStateChanged -= Apply;
            ViewpointTour.Ended -= ApplyAfterTour;
            if (_follower != null) _follower.Moved -= Apply;
            Release();
        }

        // После обзора точек камера снова в своём кадре — и в глазах со своей оптикой.
        private void ApplyAfterTour()
        {
            // Apply leaves an already mounted camera alone when the figure has not changed, so the
            // eye optics are set again here. The over-table case sets its own optics in
            // ShowOverTable.
            Apply();
            if (_eyeMount != null)
            {
                _camera.fieldOfView = _fieldOfView;
                _camera.nearClipPlane = _headNearClip;
            }
        }

        // Свои глаза следуют за телом и взглядом персонажа, которые только что
        // заняли свои места.
        private void LateUpdate()
        {
            // Mounting is retried every frame while the viewer is seated but unmounted. This
            // covers a figure that appears after Apply ran. _failedFigure stops these retries for
            // a figure that lacks the eye rig.
            if (_camera != null && _table.Viewer != DurakTableLayout.NoViewer && _mountedFigure == null) TryMountEyes();
            if (_eyeMount != null) _camera.transform.SetPositionAndRotation(_eyeMount.position, _eyeMount.rotation);
        }

        private void Apply()
        {
            // With no client state or an empty table there is nothing to frame, so the camera goes
            // back to the scene.
            if (_source.ClientState == null || _table.SeatCount == 0)
            {
                Release();
                return;
            }

            // The camera is borrowed once. If the scene has no main camera, each later Apply tries
            // again.
            if (_camera == null && TryBorrow() == false) return;

            if (_table.Viewer == DurakTableLayout.NoViewer)
            {
                ShowOverTable();
                return;
            }

            // A changed seat or a replaced figure drops the old mount first. When neither a
            // mounted nor a current figure exists, the two are equal and nothing happens, and
            // LateUpdate mounts later.
            if (_mountedFigure != _figures.FigureAt(_table.Viewer))
            {
                Unmount();
                TryMountEyes();
            }
        }

        private Pose ViewPose
        {
            get
            {
                // The rest view is computed in table space and carried into world space by this
                // object's transform, so moving the table moves the view with it.
                var local = LocalRestView();
                return new Pose(transform.TransformPoint(local.position), transform.rotation * local.rotation);
            }
        }

        // Покой зрителя в координатах стола.
        private Pose LocalRestView()
        {
            var seats = _table.SeatCount;
            // A spectator's view comes from a point on the circle plus the rig's distance, eye
            // height and aim settings. A seated viewer's view comes from the chair pose plus the
            // rest eye offset.
            if (_table.Viewer == DurakTableLayout.NoViewer)
                return DurakTableLayout.HeadView(
                    DurakTableLayout.OnCircle(0, DurakTableLayout.NoViewer, seats, 1f), _distance,
                    _eyeHeight, _table.TableHeight, _aimBeyondCenter);

            return DurakTableLayout.SeatedEyeView(
                DurakTableLayout.SeatedPose(_table.Viewer, _table.Viewer, seats, _table.ChairRadius, _figures.OffsetFromChair),
                _restEyeOffset, _table.TableHeight, _aimBeyondCenter);
        }

        private void ShowOverTable()
        {
            Unmount();
            var view = ViewPose;
            _camera.transform.SetPositionAndRotation(view.position, view.rotation);
            _camera.fieldOfView = _fieldOfView;
            // Over the table, the near clip goes back to the camera's own value, while the field
            // of view stays the table's.
            _camera.nearClipPlane = _savedNearClip;
        }

        /// <summary>
        /// Null unless the camera is in the eyes, so callers get no look input while the rig is not
        /// mounted.
        /// </summary>
        public SeatLookInput Look => _mountedFigure != null ? _look : null;

        /// <summary>
        /// Recomputed from the current layout on every read.
        /// </summary>
        public float RestPitchDegrees => RestPitch();

        private void TryMountEyes()
        {
            var figure = _figures.FigureAt(_table.Viewer);
            if (figure == null || figure == _failedFigure) return;

            var eyes = figure.Find(EyeMountPath);
            _look = figure.GetComponent<SeatLookInput>();
            _gaze = figure.GetComponent<AvatarGaze>();
            // All three are needed: the eye mount to place the camera, the look input to steer it,
            // and the gaze to hand over.
            if (eyes == null || _look == null || _gaze == null)
            {
                Debug.LogError($"{nameof(DurakCameraRig)}: у своего персонажа нет {EyeMountPath}, " +
                               $"{nameof(SeatLookInput)} или {nameof(AvatarGaze)} — камера в глаза не встанет.", figure);
                _failedFigure = figure; // иначе писалось бы каждый кадр
                return;
            }

            _eyeMount = eyes;
            _camera.transform.SetPositionAndRotation(eyes.position, eyes.rotation);
            _camera.fieldOfView = _fieldOfView;
            _camera.nearClipPlane = _headNearClip;
            _gaze.IsControlled = true; // взглядом управляет ввод игрока
            // Button look starts at the pitch of the seated rest view.
            _look.UseButtonLook(RestPitch(), true);

            // Set only after a complete mount; the early returns above leave _mountedFigure null.
            _mountedFigure = figure;
        }

        // Тангаж покоя, в градусах.
        private float RestPitch() => Mathf.Asin(-(LocalRestView().rotation * Vector3.forward).y) * Mathf.Rad2Deg;

        private void Unmount()
        {
            if (_mountedFigure == null) return;

            // Control goes back to the table-driven gaze and to cursor look before the references
            // are cleared.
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

            // The camera is detached with its world pose kept, so the world poses the rig sets are
            // not moved by the old parent. Release reattaches it.
            _camera.transform.SetParent(null, true);
            return true;
        }

        private void Release()
        {
            Unmount();
            // Without a borrowed camera there is nothing to restore, so a second Release in a row
            // does nothing beyond Unmount.
            if (_camera == null) return;

            _camera.transform.SetParent(_savedParent, true);
            _camera.transform.SetPositionAndRotation(_savedPosition, _savedRotation);
            _camera.fieldOfView = _savedFieldOfView;
            _camera.nearClipPlane = _savedNearClip;
            _camera = null;
            _failedFigure = null; // при новом сидении фигура проверяется заново
        }
    }
}
