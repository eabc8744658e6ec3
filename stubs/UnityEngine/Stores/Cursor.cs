/*
 * Stand-in for the Unity engine: the mouse cursor's lock state and visibility, kept as set.
 */
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }
}
