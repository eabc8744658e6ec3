/* Stand-in for the Unity engine: SceneManagement.Scene, a named set of root objects. */
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal SceneData data;
        internal Scene(SceneData d) { data = d; }

        public string name => data?.name;
        public bool IsValid() => data is object && !data.unloaded;
        /// <summary>
        /// Unity throws ArgumentException for an invalid scene; here a default scene gives
        /// NullReferenceException.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data.roots.ToArray();

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    internal sealed class SceneData
    {
        public string name;
        public bool unloaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }
}
