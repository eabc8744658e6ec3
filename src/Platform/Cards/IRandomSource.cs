/*
 * Where shuffles and draws by lot take their numbers from: a seeded source repeats a game, an
 * unpredictable one is seeded from the system's random generator.
 */
using System;

namespace Platform.Cards
{
    public interface IRandomSource
    {
        /// <summary>Число от 0 до maxExclusive - 1.</summary>
        int Next(int maxExclusive);
    }

    public sealed class SeededRandom : IRandomSource
    {
        private readonly Random _random;

        public SeededRandom(int seed)
        {
            _random = new Random(seed);
        }

        public static SeededRandom CreateUnpredictable() => new SeededRandom(Random.Shared.Next());

        public int Next(int maxExclusive) => _random.Next(maxExclusive);
    }
}
