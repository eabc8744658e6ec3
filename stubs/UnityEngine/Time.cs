/* Stand-in for the Unity engine: Time, advanced by StandIn.Player.Frame. */
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static double unscaledTimeAsDouble { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            unscaledTimeAsDouble += seconds;
            // deltaTime is not capped here, while Unity limits it to Time.maximumDeltaTime.
            deltaTime = seconds * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            time = deltaTime = unscaledDeltaTime = 0f;
            unscaledTimeAsDouble = 0d;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
