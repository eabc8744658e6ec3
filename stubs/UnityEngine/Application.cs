/* Stand-in for the Unity engine: Application (page address, platform, scenes that can be loaded). */
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        // Empty unless the start is given a page address (StandIn.Player.PageUrl).
        public static string absoluteURL { get; internal set; } = "";

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static bool CanStreamedLevelBeLoaded(string levelName) =>
            SceneManagement.SceneManager.buildable.ContainsKey(levelName);
    }
}
