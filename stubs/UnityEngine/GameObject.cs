/* Stand-in for the Unity engine: GameObject (components, activity, scene, tag). */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal SceneData sceneData;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        // A new object is a root of the active scene; a clone being built is in none yet.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (inScene) MoveToScene(World.ActiveScene);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(transform.root.gameObject.sceneData);

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy =>
            activeSelfFlag && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy) World.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed is object && !needed.IsAbstract && GetComponent(needed) is null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            World.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        /// <summary>
        /// Internal here, while Unity's GetComponent(Type) is public; it also serves the
        /// RequireComponent check in AddComponent.
        /// </summary>
        internal Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) found.Add(t);
            return found.ToArray();
        }

        // This object first, then its children depth first; active ones only unless asked.
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            // Every ancestor is searched whether active or not, unlike Unity, whose
            // GetComponentInParent skips inactive objects by default.
            for (Transform t = transform; t is object; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found is object) return found;
            }
            return default;
        }

        // Only roots belong to a scene directly; their children follow them.
        internal void MoveToScene(SceneData target)
        {
            if (sceneData == target) return;
            sceneData?.roots.Remove(this);
            sceneData = target;
            target?.roots.Add(this);
        }
    }
}
