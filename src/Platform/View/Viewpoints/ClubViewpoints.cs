/*
 * Borrows the main camera for numbered viewpoints. Update reads the digit keys and enters or
 * leaves a viewpoint, and LateUpdate then writes the camera pose, field of view and near clip
 * every frame. Entering from free mode first saves the camera's pose, FOV and near clip, and
 * leaving restores them. The module also publishes the mode and its point count through
 * ViewpointTour, which FlyCamera and LobbyHud read, and answers ViewpointTour.RequestStop by
 * leaving.
 */
using Platform.View.Avatars;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Ставит главную камеру в отмеченные точки по цифровым клавишам 1–9; 0 или Escape
    /// возвращают камере прежние позу, угол обзора и ближнюю плоскость. Пока ракурс
    /// включён, правой кнопкой мыши можно осмотреться.
    /// </summary>
    [DefaultExecutionOrder(2000)]
    public sealed class ClubViewpoints : MonoBehaviour
    {
        /// <summary>
        /// Only keys 1–9 exist, so points after the ninth can never be chosen.
        /// </summary>
        private const int MaxPoints = 9;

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
        /// <summary>
        /// The chosen point; non-null exactly while a viewpoint is on, and IsActive is derived from
        /// it.
        /// </summary>
        private Transform _point;
        private float _yaw;
        private float _pitch;
        /// <summary>
        /// The camera state before the first viewpoint was entered; switching between points keeps
        /// it, so leaving always returns to free mode.
        /// </summary>
        private Pose _savedPose;
        private float _savedFieldOfView;
        private float _savedNearClip;

        public bool IsActive => _point != null;

        private void OnEnable()
        {
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            ViewpointTour.StopRequested += Leave;
            // LobbyHud reads this count for its hint, and it is capped the same way as the key
            // lookup.
            ViewpointTour.PointCount = Mathf.Min(_points.Length, MaxPoints);
        }

        private void OnDisable()
        {
            // Leave runs before unsubscribing, so disabling the component mid-viewpoint still
            // restores the camera and clears the shared flag.
            Leave();
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            ViewpointTour.StopRequested -= Leave;
            ViewpointTour.PointCount = 0;
        }

        private void Update()
        {
            // A non-zero keyboardControl means an IMGUI field such as the lobby code box has
            // focus, so typed digits do not move the camera.
            if (Keyboard.current == null || GUIUtility.keyboardControl != 0)
            {
                return;
            }

            // A point key is checked before the exit keys, so pressing a point key and 0 in the
            // same frame enters the point.
            int index = PressedPointIndex();
            if (index >= 0)
            {
                Enter(index);
                return;
            }

            if (IsActive && (Keyboard.current.digit0Key.wasPressedThisFrame
                             || Keyboard.current.numpad0Key.wasPressedThisFrame
                             || Keyboard.current.escapeKey.wasPressedThisFrame))
            {
                Leave();
            }
        }

        /// <summary>
        /// With execution order 2000, this LateUpdate runs after default-order scripts, so its
        /// camera pose wins over their writes in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsActive)
            {
                return;
            }

            if (_camera == null)
            {
                // If the camera is gone, nothing is restored; Abandon only clears the mode.
                Debug.LogError("ClubViewpoints: главную камеру уничтожили во время ракурса — ракурс снят.", this);
                Abandon();
                return;
            }

            LookWithMouse();
            // Position comes from the point and rotation from yaw and pitch, so mouse looking
            // turns the view without moving it.
            _camera.transform.SetPositionAndRotation(_point.position, ViewpointLook.ToRotation(_yaw, _pitch));
            _camera.fieldOfView = _fieldOfView;
            _camera.nearClipPlane = _nearClip;
        }

        private int PressedPointIndex()
        {
            int count = Mathf.Min(_points.Length, MaxPoints);
            for (int i = 0; i < count; i++)
            {
                // Relies on Digit1…Digit9 and Numpad1…Numpad9 being consecutive in the Key enum: i
                // = 2 gives Digit3 and Numpad3. When several keys are pressed, the lowest index
                // wins.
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

            // The camera is borrowed and saved only on entry from free mode; going from point 2 to
            // point 5 keeps the state saved before point 2.
            if (!IsActive && !TryBorrowCamera())
            {
                return;
            }

            _point = point;
            ViewpointLook.FromRotation(point.rotation, out _yaw, out _pitch);
            // The pitch read from the point's rotation goes through LookPitch.Add with a zero step
            // and the limit on both sides, the same call the mouse uses.
            _pitch = LookPitch.Add(_pitch, 0f, _pitchLimit, _pitchLimit);

            ViewpointTour.SetActive(true);
        }

        private bool TryBorrowCamera()
        {
            _camera = Camera.main;
            if (_camera == null)
            {
                Debug.LogError("ClubViewpoints: главной камеры нет — ракурс не показать.", this);
                return false;
            }

            SaveCameraState();
            // The cursor is unlocked and shown while on a viewpoint, in case free-fly had locked
            // it.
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

        private void LookWithMouse()
        {
            if (Mouse.current == null || !Mouse.current.rightButton.isPressed)
            {
                return;
            }

            Vector2 delta = Mouse.current.delta.ReadValue();
            _yaw += delta.x * _sensitivity;
            // Mouse up gives a positive delta.y; it is negated because positive pitch looks down
            // in Unity.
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
                _camera.transform.SetPositionAndRotation(_savedPose.position, _savedPose.rotation);
                _camera.fieldOfView = _savedFieldOfView;
                _camera.nearClipPlane = _savedNearClip;
            }

            Abandon();
        }

        /// <summary>
        /// Clears the mode without touching the camera; ViewpointTour raises Ended only if the mode
        /// was on.
        /// </summary>
        private void Abandon()
        {
            _point = null;
            _camera = null;
            ViewpointTour.SetActive(false);
        }

        /// <summary>
        /// При выгрузке сцены, пока ракурс включён, снимок состояния камеры обновляется тем, что
        /// вернули камере компоненты выгруженной сцены; то, что камере задал ракурс, в снимок не
        /// попадает.
        /// </summary>
        private void OnSceneUnloaded(Scene scene)
        {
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
