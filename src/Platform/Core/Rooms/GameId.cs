/*
 * The id of a game in the catalog, such as "durak" or "blackjack": lower-case latin letters and
 * digits. Rooms name their game by it, and it travels as a string.
 */
using System;

namespace Platform.Core.Rooms
{
    /// <summary>Идентификатор игры.</summary>
    public readonly struct GameId : IEquatable<GameId>
    {
        private readonly string _id;

        /// <summary>Throws on an id that IsValid refuses.</summary>
        public GameId(string id)
        {
            if (!IsValid(id))
                throw new ArgumentException($"Негодный идентификатор игры: «{id}».", nameof(id));

            _id = id;
        }

        public static bool IsValid(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            foreach (char c in id)
            {
                if (!(c >= 'a' && c <= 'z' || c >= '0' && c <= '9'))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString() => _id ?? string.Empty;

        public bool Equals(GameId other) => _id == other._id;
        public override bool Equals(object obj) => obj is GameId other && Equals(other);
        public override int GetHashCode() => _id == null ? 0 : _id.GetHashCode();
        public static bool operator ==(GameId a, GameId b) => a.Equals(b);
        public static bool operator !=(GameId a, GameId b) => !a.Equals(b);
    }
}
