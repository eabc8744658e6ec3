/*
 * The code of a room: six letters or digits. The host draws a new one for every room it opens;
 * players read it from the lobby list, type it or get it inside an invite link.
 */
using System;
using Platform.Cards;

namespace Platform.Core.Rooms
{
    /// <summary>Код комнаты: шесть латинских букв или цифр.</summary>
    public readonly struct RoomCode : IEquatable<RoomCode>
    {
        public const int Length = 6;

        private const string Symbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>Six upper-case symbols; null in a default value.</summary>
        private readonly string _code;

        private RoomCode(string code)
        {
            _code = code;
        }

        /// <summary>False for default, which stands for "no room".</summary>
        public bool Exists => _code != null;

        /// <summary>A new code drawn at random, for a room the host opens.</summary>
        public static RoomCode NewCode(IRandomSource random)
        {
            var symbols = new char[Length];
            for (int i = 0; i < Length; i++)
            {
                symbols[i] = Symbols[random.Next(Symbols.Length)];
            }

            return new RoomCode(new string(symbols));
        }

        /// <summary>
        /// Trims and ignores case; reads both the plain form and the shown one with a dash in the
        /// middle.
        /// </summary>
        public static bool TryParse(string text, out RoomCode code)
        {
            code = default;
            if (text == null)
            {
                return false;
            }

            string plain = text.Trim().ToUpperInvariant();
            if (plain.Length == Length + 1 && plain[Length / 2] == '-')
            {
                plain = plain.Remove(Length / 2, 1);
            }

            if (plain.Length != Length)
            {
                return false;
            }

            foreach (char c in plain)
            {
                if (Symbols.IndexOf(c) < 0)
                {
                    return false;
                }
            }

            code = new RoomCode(plain);
            return true;
        }

        /// <summary>Для людей: «ABC-123». Пусто, если комнаты нет.</summary>
        public override string ToString() =>
            _code == null ? string.Empty : _code.Substring(0, Length / 2) + "-" + _code.Substring(Length / 2);

        /// <summary>Для сети и ссылок: «ABC123». Пусто, если комнаты нет.</summary>
        public string ToPlainString() => _code ?? string.Empty;

        public bool Equals(RoomCode other) => _code == other._code;
        public override bool Equals(object obj) => obj is RoomCode other && Equals(other);
        public override int GetHashCode() => _code == null ? 0 : _code.GetHashCode();
        public static bool operator ==(RoomCode a, RoomCode b) => a.Equals(b);
        public static bool operator !=(RoomCode a, RoomCode b) => !a.Equals(b);
    }
}
