/* Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour. */
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) World.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Message bookkeeping: Awake sent, OnEnable in force, Start sent; place in the update order.
        internal bool awoken, onEnabled, started;
        internal int order;
        internal long sequence;
    }
}
