/*
 * Stand-in for the Unity engine: renderers, meshes, materials and shader property blocks as value
 * stores; nothing is drawn. A renderer's world bounds come from its MeshFilter's mesh bounds
 * carried through the transform.
 */
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public abstract class Renderer : Component
    {
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material sharedMaterial;

        readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        /// <summary>World-space box around the mesh's local box; a point at the transform without a mesh.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 hi = -lo;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 e = local.extents;
                    Vector3 p = transform.TransformPoint(local.center + new Vector3(
                        (corner & 1) == 0 ? -e.x : e.x, (corner & 2) == 0 ? -e.y : e.y, (corner & 4) == 0 ? -e.z : e.z));
                    lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                    hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        /// <summary>Fills the block with this renderer's values, as the engine does.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            foreach (KeyValuePair<int, object> pair in _properties) properties.values[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _properties.Clear();
            foreach (KeyValuePair<int, object> pair in properties.values) _properties[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    /// <summary>A placeholder mesh: only its local bounds, which the start sets.</summary>
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Material : Object
    {
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object value) ? (Vector4)value : default;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object value) ? (Color)value : default;
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>One id per property name for the life of the process, as the engine gives.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }
}
