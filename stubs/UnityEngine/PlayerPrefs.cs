/* Stand-in for the Unity engine: PlayerPrefs, kept as JSON in a file so values outlive the process.
 * The file: StandIn.Player.PlayerPrefsPath, else the environment variable CLUB_PLAYERPREFS, else
 * ~/.club/playerprefs. Every change is written at once. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static string path;
        private static Dictionary<string, string> values;

        private static string File =>
            path ?? Environment.GetEnvironmentVariable("CLUB_PLAYERPREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".club", "playerprefs");

        private static Dictionary<string, string> Values =>
            values ??= System.IO.File.Exists(File)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, string>();

        internal static void Forget() => values = null;

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }

        public static void Save()
        {
            string file = File;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            System.IO.File.WriteAllText(file, JsonSerializer.Serialize(Values,
                new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }));
        }
    }
}
