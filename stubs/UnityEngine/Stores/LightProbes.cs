/*
 * Stand-in for the Unity engine: LightProbes. No light is baked, so there is nothing to rebuild.
 */
namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        public static void TetrahedralizeAsync() { }
    }
}
