/*
 * Stand-in for the Unity engine: UnityEngine.Random, the engine's shared random source.
 */
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random Source = new System.Random();

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)Source.NextDouble() * (maxInclusive - minInclusive);
    }
}
