/* Stand-in for the Unity engine: Rendering.ShadowCastingMode, stored by Renderer. */
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
