/* Stand-in for the Unity engine: the one world of a process (behaviours in update order, scenes,
 * pending destroys) and the messages sent to MonoBehaviours by reflection. */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class World
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData ActiveScene;
        private static SceneData dontDestroy;
        private static long sequence;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static World() { NewScene("Untitled"); }

        internal static SceneData DontDestroyScene => dontDestroy ??= new SceneData { name = "DontDestroyOnLoad" };

        internal static SceneData NewScene(string name)
        {
            var scene = new SceneData { name = name };
            scenes.Add(scene);
            ActiveScene ??= scene;
            return scene;
        }

        // A component joined an object: it takes its place in the update order ([DefaultExecutionOrder],
        // then creation) and is woken when its object is active.
        internal static void Added(Component c)
        {
            if (c is Camera camera) cameras.Add(camera);
            if (!(c is MonoBehaviour mb)) return;
            mb.sequence = ++sequence;
            var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), true);
            mb.order = attribute?.order ?? 0;
            int at = behaviours.Count;
            while (at > 0 && behaviours[at - 1].order > mb.order) at--;
            behaviours.Insert(at, mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        // A clone joins the world whole, parents before children.
        internal static void Register(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) Added(c);
            foreach (Transform child in go.transform.children.ToArray()) Register(child.gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (nowActive) Activate(mb); else Deactivate(mb);
                }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledFlag) Activate(mb); else Deactivate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }

        internal static bool Runs(MonoBehaviour mb) => mb.started && mb.onEnabled && !mb.destroyed;

        // Start goes to every enabled behaviour that has not had it, also to those made by a Start.
        internal static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.started && mb.onEnabled && !mb.destroyed)
                    {
                        mb.started = true;
                        any = true;
                        Send(mb, "Start");
                    }
            }
        }

        internal static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Runs(mb)) Send(mb, message);
        }

        // Message methods are found by name on the type or its bases, whatever their access;
        // an exception is logged and the frame goes on, as in the engine.
        internal static bool Send(object target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method is null && t is object && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method is null) return false;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            behaviours.RemoveAll(mb => mb.destroyed);
            cameras.RemoveAll(c => c.destroyed);
        }

        /// <summary>
        /// A Transform passed here is left as it is, without any message, while Unity refuses to
        /// destroy a Transform component and logs an error telling the caller to destroy the
        /// GameObject instead.
        /// </summary>
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) ActiveChanged(go, false);
                SendDestroy(go);
                go.transform.SetParentRaw(null);
                go.MoveToScene(null);
                MarkDestroyed(go);
            }
            else if (o is Component c && !(o is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(o is Transform)) o.destroyed = true;
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            foreach (Transform child in go.transform.children.ToArray()) SendDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // Scene unloading destroys the scene's objects at once.
        internal static void DestroyScene(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToArray()) DestroyNow(root);
            scene.unloaded = true;
            scenes.Remove(scene);
            if (ActiveScene == scene) ActiveScene = scenes.Count > 0 ? scenes[0] : null;
        }

        internal static void Clear()
        {
            foreach (SceneData scene in scenes.ToArray()) DestroyScene(scene);
            if (dontDestroy is object) foreach (GameObject root in dontDestroy.roots.ToArray()) DestroyNow(root);
            dontDestroy = null;
            pendingDestroy.Clear();
            behaviours.Clear();
            cameras.Clear();
            ActiveScene = null;
            NewScene("Untitled");
        }
    }
}
