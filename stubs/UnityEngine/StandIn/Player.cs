/*
 * Stand-in for the Unity engine: the frame driver the start and the tests call in place of the
 * engine's player loop, and the queue of what a person does (clicks, typing, keys, the mouse).
 *
 * A frame: time advances; queued input takes effect; scene loads asked for earlier complete;
 * Start, Update, LateUpdate; the OnGUI passes (a MouseDown pass when the mouse was clicked, a
 * KeyDown pass for Enter, then the Repaint pass that is recorded as Screen); pending destroys.
 *
 * Screen is the text of the last frame's Repaint pass, one line per vertical layout item, the
 * controls of one horizontal group on one line separated by a space. Labels appear as text with
 * rich-text tags removed. Controls a person can use are numbered in draw order within the frame:
 *   button      [3 Сесть]
 *   toggle      [4 x Перевести картой]   (x when on, a space when off)
 *   text field  {1 Vasya}
 *   slider      <2 5 of 1..6>
 * A control drawn while GUI.enabled is false is marked "(off) " after its number, e.g.
 * [3 (off) Сесть], and ignores what is queued for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        private static bool initialized;

        /// <summary>The text of the last frame's OnGUI passes (see the file header for the format).</summary>
        public static string Screen { get; private set; } = "";

        /// <summary>The page address Application.absoluteURL gives ("" when none).</summary>
        public static string PageUrl
        {
            get => Application.absoluteURL;
            set => Application.absoluteURL = value ?? "";
        }

        /// <summary>The file PlayerPrefs keeps its values in; null takes the environment variable
        /// CLUB_PLAYERPREFS, else ~/.club/playerprefs.</summary>
        public static string PlayerPrefsPath
        {
            get => PlayerPrefs.path;
            set { PlayerPrefs.path = value; PlayerPrefs.Forget(); }
        }

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] method of the loaded assemblies (and
        /// those they reference), once a process. Frame calls it if not done.</summary>
        public static void RunInitializeOnLoadMethods()
        {
            if (initialized) return;
            initialized = true;
            var assemblies = new Dictionary<string, Assembly>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (Assembly.GetEntryAssembly() is Assembly entry) pending.Enqueue(entry);
            while (pending.Count > 0)
            {
                Assembly a = pending.Dequeue();
                if (a.IsDynamic || assemblies.ContainsKey(a.FullName) || IsFramework(a.GetName().Name)) continue;
                assemblies[a.FullName] = a;
                foreach (AssemblyName reference in a.GetReferencedAssemblies())
                    if (!IsFramework(reference.Name))
                        try { pending.Enqueue(Assembly.Load(reference)); } catch (Exception) { }
            }
            var methods = new List<MethodInfo>();
            foreach (Assembly a in assemblies.Values)
            {
                if (a != typeof(Object).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t is object).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) methods.Add(m);
            }
            foreach (MethodInfo method in methods) method.Invoke(null, null);
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit")
            || name == "netstandard" || name == "mscorlib" || name.StartsWith("testhost");

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Frame(float seconds)
        {
            RunInitializeOnLoadMethods();
            Time.Advance(seconds);
            Devices.BeginFrame();
            SceneManager.CompletePending();
            World.RunStarts();
            World.SendAll("Update");
            World.SendAll("LateUpdate");
            Screen = Imgui.RunPasses(Devices.clicked, Devices.keyCode);
            World.DestroyPending();
        }

        /// <summary>A fresh world: destroys every object, clears scenes, time, input and GUI
        /// queues, the clipboard, the page address and cached PlayerPrefs. The
        /// [RuntimeInitializeOnLoadMethod] methods are not run again.</summary>
        public static void Reset()
        {
            World.Clear();
            SceneManager.Clear();
            Time.Clear();
            Devices.Clear();
            Imgui.Clear();
            Application.absoluteURL = "";
            PlayerPrefs.Forget();
            Screen = "";
        }

        /// <summary>Registers a scene that SceneManager can load by name; build makes its objects
        /// (they go into the new scene).</summary>
        public static void AddScene(string name, Action build) => SceneManager.buildable[name] = build;

        /// <summary>Next frame: the control with this number, or the first drawn with this label,
        /// is clicked (a button returns true, a toggle flips). Clears text-field focus.</summary>
        public static void Click(string labelOrNumber) => Imgui.click = labelOrNumber;

        /// <summary>Next frame: the text field with this number returns this text and takes focus.</summary>
        public static void Type(int control, string text) => Imgui.typed[control] = text;

        /// <summary>Next frame: the slider with this number returns this value (clamped to its range).</summary>
        public static void Set(int control, float value) => Imgui.sets[control] = value;

        /// <summary>Next frame: the key is pressed (wasPressedThisFrame); it is released the frame after.
        /// Enter also reaches OnGUI as a KeyDown event.</summary>
        public static void Key(InputSystem.Key key) => Devices.keys.Add(key);

        /// <summary>Next frame: the pointer moves to (x, y) in screen pixels, origin bottom left as
        /// Mouse.current.position, and the left button is pressed there (Event.current is a
        /// MouseDown at the same point, origin top left, in an OnGUI pass of its own).</summary>
        public static void Mouse(float x, float y) => Devices.click = new Vector2(x, y);

        /// <summary>Next frame: the pointer moves to (x, y) in screen pixels, no button pressed.</summary>
        public static void Point(float x, float y) => Devices.pointTo = new Vector2(x, y);

        /// <summary>Next frame: the right button is held while the mouse moves by (dx, dy) pixels (the
        /// pointer stays, as under a locked cursor); it is released the frame after.</summary>
        public static void Drag(float dx, float dy) => Devices.dragBy = new Vector2(dx, dy);

        /// <summary>Next frame: the wheel turns by this many notches (up positive).</summary>
        public static void Scroll(float notches) => Devices.scroll = notches;
    }
}
