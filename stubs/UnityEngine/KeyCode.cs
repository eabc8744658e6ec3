/* Stand-in for the Unity engine: KeyCode, the keys an IMGUI KeyDown event names. */
namespace UnityEngine
{
    public enum KeyCode { None = 0, Return = 13, KeypadEnter = 271 }
}
