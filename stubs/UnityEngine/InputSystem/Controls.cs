/* Stand-in for the Unity engine's Input System: the controls of a device (buttons, keys, 2D values). */
namespace UnityEngine.InputSystem.Controls
{
    // A press queued through StandIn.Player holds the button for one frame, then releases it.
    public class ButtonControl
    {
        internal bool held;
        internal int pressedFrame = -1, releasedFrame = -1;

        public bool isPressed => held;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;

        internal void Press() { held = true; pressedFrame = Time.frameCount; }
        internal void Release() { if (held && pressedFrame != Time.frameCount) { held = false; releasedFrame = Time.frameCount; } }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class DpadControl
    {
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }
}
