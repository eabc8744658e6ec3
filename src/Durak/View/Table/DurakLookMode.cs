/*
 * Lets the player use a key to switch the camera rig's look input between button look and
 * mouse-look, locking and hiding the cursor while aiming and drawing a dot at the centre of the
 * screen. Update watches the toggle and Escape keys and backs off during a viewpoint tour. It also
 * turns the mode off if the rig swaps its look input. Being on and aiming are separate: Escape
 * frees the cursor but leaves the mode on until Recapture locks it again or the key turns it off.
 */
using Platform.View.Avatars;
using Platform.View.Viewpoints;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Durak.View.Table
{
    /// <summary>
    /// An aiming mode: the view turns with the mouse around a fixed eye and a crosshair marks the
    /// middle of the screen.
    /// <para>
    /// It is optional — the table game stays playable by clicking cards.
    /// </para>
    /// <para>
    /// The mode owns no game state and sends nothing: it only switches the rig's look input
    /// between cursor and button look and captures or releases the cursor.
    /// </para>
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

        private DurakCameraRig _rig;
        /// <summary>
        /// The look input taken over at TurnOn; it is non-null exactly while the mode is on.
        /// </summary>
        private SeatLookInput _look;

        /// <summary>Between toggling it on and it turning itself off; even when it does not aim.</summary>
        public bool IsOn => _look != null;

        /// <summary>
        /// The mouse is captured — the view is following it. False once Escape has given the
        /// mouse back.
        /// </summary>
        public bool IsAiming => IsOn && Cursor.lockState == CursorLockMode.Locked;

        /// <summary>No cursor is drawn while aiming, so the point under the crosshair is the game's own.</summary>
        public static Vector2 AimPoint => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        private void Awake()
        {
            _rig = GetComponent<DurakCameraRig>();
        }

        /// <summary>Switching the scene off does not destroy the mode, so nothing stays captured for the page.</summary>
        private void OnDisable() => TurnOff();

        private void Update()
        {
            // The rig replaced its look input, so the held one is stale; TurnOff then skips
            // restoring it and only frees the cursor.
            if (IsOn && _rig.Look != _look)
            {
                TurnOff();
                return;
            }
            if (ViewpointTour.IsActive)
            {
                // A tour only frees the cursor; the mode stays on.
                ReleaseCursorIfAiming();
                return;
            }
            // With no keyboard device, nothing toggles this frame.
            if (Keyboard.current == null) return;
            if (Keyboard.current[_toggleKey].wasPressedThisFrame) Toggle();
            else if (Keyboard.current.escapeKey.wasPressedThisFrame) ReleaseCursorIfAiming();
        }

        /// <summary>Only ever the aiming crosshair; the rest of the screen is the game's own.</summary>
        private void OnGUI()
        {
            // Drawn only on Repaint, because OnGUI also runs for layout and input events.
            if (!IsAiming || Event.current.type != EventType.Repaint) return;
            var previous = GUI.color;
            // The backing is 2 px wider, so a 1 px dark rim rings the dot: size 6 puts a 6 px
            // square over an 8 px one.
            DrawSquare(_crosshairSize + 2f, new Color(0f, 0f, 0f, 0.6f));
            DrawSquare(_crosshairSize, _crosshairColor);
            GUI.color = previous;
        }

        /// <summary>
        /// Captures the cursor again while the mode is on but no longer aiming, e.g. after Escape
        /// gave it back.
        /// </summary>
        public void Recapture()
        {
            if (IsOn && !IsAiming) CaptureCursor();
        }

        private void Toggle()
        {
            if (IsOn) TurnOff();
            else TurnOn();
        }

        private void TurnOn()
        {
            _look = _rig.Look;
            // With no look input the mode stays off and the cursor is left untouched.
            if (_look == null) return;
            _look.UseCursorLook();
            CaptureCursor();
        }

        private void TurnOff()
        {
            // Button look is restored only if the rig still uses this input.
            if (_look != null && _rig.Look == _look) _look.UseButtonLook(_rig.RestPitchDegrees, false);
            // Read before _look is cleared, because IsOn is derived from it. A mode that was
            // already off leaves the cursor alone, so OnDisable on an off mode changes nothing.
            var wasOn = IsOn;
            _look = null;
            if (wasOn) ReleaseCursor();
        }

        private void ReleaseCursorIfAiming()
        {
            if (IsAiming) ReleaseCursor();
        }

        /// <summary>Hidden and locked while aiming.</summary>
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
            GUI.DrawTexture(
                new Rect((Screen.width - size) * 0.5f, (Screen.height - size) * 0.5f, size, size),
                Texture2D.whiteTexture);
        }
    }
}
