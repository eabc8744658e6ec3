namespace Durak.View.Table
{
    using Platform.View.Avatars;
    using UnityEngine;
    using UnityEngine.InputSystem;
    using Platform.View.Viewpoints;

    /// <summary>
    /// Режим свободного взгляда за столом, поверх его обычного режима.
    ///
    /// <see cref="_toggleKey"/> переключает режим, Esc возвращает курсор, оставляя режим
    /// включённым: <see cref="Recapture"/> снова его захватывает.
    ///
    /// Пока курсор захвачен, в центре экрана рисуется точка прицела.
    /// </summary>
    [RequireComponent(typeof(DurakCameraRig))]
    public sealed class DurakLookMode : MonoBehaviour
    {
        [Tooltip("Клавиша режима.")]
        [SerializeField] private Key _toggleKey = Key.F;

        [Tooltip("Сторона точки прицела, в пикселях.")]
        [SerializeField, Min(2f)] private float _crosshairSize = 6f;

        [Tooltip("Цвет точки прицела; под ней — тёмная подложка на 2 пикселя шире.")]
        [SerializeField] private Color _crosshairColor = new Color(1f, 1f, 1f, 0.9f);

        private DurakCameraRig _rig = null;

        /// <summary>Пишущий взгляд этого режима; <c>null</c> — режим выключен.</summary>
        private SeatLookInput _look = null;

        /// <summary>Идёт ли режим сейчас — то есть владеет ли он взглядом.</summary>
        public bool IsOn => _look != null;

        /// <summary>
        /// Идёт ли сейчас свободный поворот: режим включён и курсор захвачен.
        /// </summary>
        public bool IsAiming => IsOn && Cursor.lockState == CursorLockMode.Locked;

        /// <summary>
        /// Точка прицела — центр экрана в пикселях. На ней же рисуется прицел.
        /// </summary>
        public static Vector2 AimPoint => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        private void Awake() => _rig = GetComponent<DurakCameraRig>();

        // Выключение компонента гасит режим и возвращает обзор к покою.
        private void OnDisable() => TurnOff();

        private void Update()
        {
            // If something else has taken over the rig's look, the mode drops out at once so it
            // never holds a look it no longer owns.
            if (IsOn && _rig.Look != _look)
            {
                TurnOff();
                return;
            }

            // Пока идёт тур по точкам обзора, режим не переключается, а захваченный курсор
            // отпускается.
            if (ViewpointTour.IsActive)
            {
                ReleaseCursorIfAiming();
                return;
            }

            // No keyboard is present on some devices; the mode then simply stays as it is.
            if (Keyboard.current == null)
            {
                return;
            }

            // The toggle key wins over Esc when both are pressed in the same frame.
            if (Keyboard.current[_toggleKey].wasPressedThisFrame)
            {
                Toggle();
            }
            else if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                ReleaseCursorIfAiming();
            }
        }

        private void OnGUI()
        {
            // Drawing only on Repaint keeps the crosshair from being drawn once per IMGUI event in
            // a frame.
            if (!IsAiming || Event.current.type != EventType.Repaint)
            {
                return;
            }

            // GUI.color is shared by all later IMGUI drawing this frame, so it is restored after
            // tinting.
            var keep = GUI.color;
            // The dark square goes first and is 2 pixels wider, leaving a 1-pixel rim around the
            // dot, e.g. 8 px behind a 6 px dot.
            DrawSquare(_crosshairSize + 2f, new Color(0f, 0f, 0f, 0.6f));
            DrawSquare(_crosshairSize, _crosshairColor);
            GUI.color = keep;
        }

        /// <summary>
        /// Снова захватывает курсор, если режим включён, а курсор отпущен.
        /// </summary>
        public void Recapture()
        {
            if (IsOn && !IsAiming)
            {
                CaptureCursor();
            }
        }

        private void Toggle()
        {
            if (IsOn)
            {
                TurnOff();
            }
            else
            {
                TurnOn();
            }
        }

        private void TurnOn()
        {
            // Ownership is taken before the null check, so with no look on the rig the mode stays
            // off.
            _look = _rig.Look;
            if (_look == null)
            {
                return;
            }

            // The look is switched to cursor control before the cursor is locked, so the first
            // locked-mouse motion already turns the view.
            _look.UseCursorLook();
            CaptureCursor();
        }

        private void TurnOff()
        {
            // Обзор возвращается к покою, если взгляд всё ещё принадлежит этому режиму.
            if (_look != null && _rig.Look == _look)
            {
                // The rest pitch is applied only while this mode still owns the look, so a look
                // taken over by someone else is left untouched.
                _look.UseButtonLook(_rig.RestPitchDegrees, false);
            }

            // IsOn must be read before _look is cleared; otherwise the cursor would never be
            // released.
            var wasOn = IsOn;
            _look = null;

            // Turning off when already off leaves the cursor alone, so OnDisable does not unlock a
            // cursor that other code has locked.
            if (wasOn)
            {
                ReleaseCursor();
            }
        }

        private void ReleaseCursorIfAiming()
        {
            if (IsAiming)
            {
                ReleaseCursor();
            }
        }

        private static void CaptureCursor()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        private static void ReleaseCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static void DrawSquare(float size, Color color)
        {
            GUI.color = color;
            // The square is centred on AimPoint: for a 1920×1080 screen and size 6 its corner is
            // at (957, 537).
            GUI.DrawTexture(
                new Rect(
                    (Screen.width - size) * 0.5f,
                    (Screen.height - size) * 0.5f,
                    size,
                    size),
                Texture2D.whiteTexture);
        }
    }
}
