using System;
using Platform.View.Avatars;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Осмотр сцены со стороны: клавиша — ракурс, камера на месте точки и мышью вокруг,
    /// 0 или Esc — назад. Управление с клавиатуры, без кнопок.
    ///
    /// Камера не своя: на время ракурса берётся главная, а при выходе ей возвращаются
    /// поза, угол обзора и ближняя плоскость.
    /// </summary>
    [DefaultExecutionOrder(2000)]
    public sealed class ClubViewpoints : MonoBehaviour
    {
        /// <summary>
        /// Nine points fit keys 1–9. 0 is kept for going back.
        /// </summary>
        private const int MaxPoints = 9;

        /// <summary>
        /// Точки ракурсов по порядку клавиш 1, 2, …: камера встаёт в позу точки.
        /// </summary>
        [Tooltip("Точки ракурсов по порядку клавиш 1, 2, …: камера встаёт в позу точки.")]
        [SerializeField] private Transform[] _points = new Transform[0];
        [Tooltip("Угол обзора камеры на ракурсе.")]
        [SerializeField, Range(20f, 90f)] private float _fieldOfView = 60f;
        [Tooltip("Ближняя плоскость отсечения на ракурсе, в метрах.")]
        [SerializeField, Min(0.01f)] private float _nearClip = 0.05f;
        [Tooltip("Градусов поворота на пиксель движения мыши.")]
        [SerializeField, Min(0.01f)] private float _sensitivity = 0.15f;
        [Tooltip("На сколько градусов можно поднять и опустить взгляд.")]
        [SerializeField, Range(10f, 89f)] private float _pitchLimit = 80f;

        private Camera _camera;
        private Transform _point;
        private float _yaw;
        private float _pitch;
        // Состояние главной камеры до ракурса: его возвращают при выходе.
        private Pose _savedPose;
        private float _savedFieldOfView;
        private float _savedNearClip;

        public bool IsActive => _point != null;

        private void OnEnable()
        {
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            ViewpointTour.StopRequested += Leave;
            // The published count is capped the same way PressedPointIndex caps it.
            ViewpointTour.PointCount = Mathf.Min(_points.Length, MaxPoints);
        }

        private void OnDisable()
        {
            // Leaving first restores the borrowed camera before the component stops running.
            Leave();
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            ViewpointTour.StopRequested -= Leave;
            ViewpointTour.PointCount = 0;
        }

        private void Update()
        {
            // Keys are ignored while an IMGUI control has keyboard focus, so typing digits into
            // the lobby code field does not switch viewpoints.
            if (Keyboard.current == null || GUIUtility.keyboardControl != 0)
            {
                return;
            }
            int pressed = PressedPointIndex();
            if (pressed >= 0)
            {
                Enter(pressed);
            }
            else if (IsActive && (Keyboard.current.digit0Key.wasPressedThisFrame
                || Keyboard.current.numpad0Key.wasPressedThisFrame
                || Keyboard.current.escapeKey.wasPressedThisFrame))
            {
                Leave();
            }
        }

        /// <summary>
        /// Execution order 2000 runs this LateUpdate after default-order scripts, so the pose
        /// written here is the one rendered.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsActive)
            {
                return;
            }
            if (_camera == null)
            {
                Debug.LogError("ClubViewpoints: главную камеру уничтожили во время ракурса — ракурс снят.", this);
                // With the camera gone there is nothing to restore, so Abandon is used rather than
                // Leave.
                Abandon();
                return;
            }
            LookWithMouse();
            _camera.transform.SetPositionAndRotation(_point.position, ViewpointLook.ToRotation(_yaw, _pitch));
            _camera.fieldOfView = _fieldOfView;
            _camera.nearClipPlane = _nearClip;
        }

        /// <summary>Клавиша цифры номера: верхний ряд или цифровой блок.</summary>
        private int PressedPointIndex()
        {
            int points = Mathf.Min(_points.Length, MaxPoints);
            for (int i = 0; i < points; i++)
            {
                // Key values for the digits are consecutive: Digit1 + i covers 1..9, and the same
                // holds for Numpad1.
                if (Keyboard.current[Key.Digit1 + i].wasPressedThisFrame
                    || Keyboard.current[Key.Numpad1 + i].wasPressedThisFrame)
                {
                    return i;
                }
            }
            return -1;
        }

        private void Enter(int index)
        {
            Transform point = _points[index];
            if (point == null)
            {
                Debug.LogError($"ClubViewpoints: точка ракурса {index + 1} не задана.", this);
                return;
            }
            // The camera is borrowed and its state saved only on the first entry. Switching
            // between points keeps the state from before the first one.
            if (!IsActive && !TryBorrowCamera())
            {
                return;
            }
            _point = point;
            ViewpointLook.FromRotation(point.rotation, out _yaw, out _pitch);
            // Adding 0 only clamps the point's pitch into ±_pitchLimit.
            _pitch = LookPitch.Add(_pitch, 0f, _pitchLimit, _pitchLimit);
            ViewpointTour.SetActive(true);
        }

        /// <summary>
        /// Главную камеру (<see cref="Camera.main"/>) берут на время ракурса и запоминают её
        /// состояние, чтобы вернуть при выходе. Курсор освобождают и показывают.
        /// </summary>
        private bool TryBorrowCamera()
        {
            _camera = Camera.main;
            if (_camera == null)
            {
                Debug.LogError("ClubViewpoints: главной камеры нет — ракурс не показать.", this);
                return false;
            }
            SaveCameraState();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return true;
        }

        private void SaveCameraState()
        {
            _savedPose = new Pose(_camera.transform.position, _camera.transform.rotation);
            _savedFieldOfView = _camera.fieldOfView;
            _savedNearClip = _camera.nearClipPlane;
        }

        /// <summary>
        /// Пока зажата правая кнопка мыши, движение мыши поворачивает взгляд; тангаж ограничен.
        /// </summary>
        private void LookWithMouse()
        {
            if (Mouse.current == null || !Mouse.current.rightButton.isPressed)
            {
                return;
            }
            Vector2 delta = Mouse.current.delta.ReadValue();
            _yaw += delta.x * _sensitivity;
            // Mouse delta is in pixels. At 0.15 a 100 px move turns the view 15°. Moving the mouse
            // up lowers the pitch, which looks up.
            _pitch = LookPitch.Add(_pitch, -delta.y * _sensitivity, _pitchLimit, _pitchLimit);
        }

        private void Leave()
        {
            if (!IsActive)
            {
                return;
            }
            if (_camera != null)
            {
                // The restore happens only if the camera still exists. In every case the viewpoint
                // is then dropped.
                _camera.transform.SetPositionAndRotation(_savedPose.position, _savedPose.rotation);
                _camera.fieldOfView = _savedFieldOfView;
                _camera.nearClipPlane = _savedNearClip;
            }
            Abandon();
        }

        /// <summary>
        /// Ракурс снят: точка и камера забыты, осмотр больше не активен.
        /// </summary>
        private void Abandon()
        {
            _point = null;
            _camera = null;
            ViewpointTour.SetActive(false);
        }

        private void OnSceneUnloaded(Scene scene)
        {
            // Камера пережила смену сцены: заново запоминают то, что ей вернула выгруженная
            // сцена, а не то, что задал ракурс.
            if (IsActive && _camera != null)
            {
                if (_camera.transform.position != _point.position)
                {
                    _savedPose = new Pose(_camera.transform.position, _camera.transform.rotation);
                }

                if (_camera.fieldOfView != _fieldOfView)
                {
                    _savedFieldOfView = _camera.fieldOfView;
                }

                if (_camera.nearClipPlane != _nearClip)
                {
                    _savedNearClip = _camera.nearClipPlane;
                }
            }
        }
    }
}
