/*
 * The rules a room was opened with, as key/value pairs the game understands. They travel and are
 * shown as "key=value;key=value"; keys and values are non-empty and hold no '=' or ';'.
 */
using System;
using System.Collections.Generic;

namespace Platform.Core.Rooms
{
    /// <summary>Правила комнаты; смысл ключей понимает игра.</summary>
    public sealed class GameOptions
    {
        /// <summary>
        /// Rooms without rules share this instance, and TryParse returns it for null or empty text.
        /// Only TryAdd adds to _pairs, and it runs only on freshly made instances, so Empty stays
        /// empty.
        /// </summary>
        public static readonly GameOptions Empty = new GameOptions();

        /// <summary>
        /// A list rather than a dictionary keeps the pairs in their given order, so ToString writes
        /// them back in that order. Lookups scan the list linearly.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

        private GameOptions()
        {
        }

        /// <summary>Keeps the pairs in the given order; throws on a bad or repeated key or value.</summary>
        public GameOptions(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            // If a pair is refused, the pairs before it are already added, but the exception means
            // this half-filled instance is never handed out.
            if (!TryAdd(pairs, out string why))
                throw new ArgumentException(why, nameof(pairs));
        }

        public bool IsEmpty => _pairs.Count == 0;

        /// <summary>
        /// Keys are compared by ordinal equality. A null key finds nothing, because TryAdd never
        /// stores a null key.
        /// </summary>
        public bool TryGet(string key, out string value)
        {
            foreach (var pair in _pairs)
            {
                if (pair.Key == key)
                {
                    value = pair.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <summary>Null or "" gives Empty; on false, why says what is wrong.</summary>
        public static bool TryParse(string text, out GameOptions options, out string why)
        {
            options = Empty;
            why = null;
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            var pairs = new List<KeyValuePair<string, string>>();
            // "seats=4;trump=on" gives the pairs (seats, 4) and (trump, on). A trailing ';' leaves
            // an empty part with no '=', so the parse fails.
            foreach (string part in text.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                {
                    why = $"в «{part}» нет '='.";
                    return false;
                }

                // The split is at the first '=', so "a=b=c" gives key "a" and value "b=c", which
                // TryAdd then refuses.
                pairs.Add(new KeyValuePair<string, string>(part.Substring(0, eq), part.Substring(eq + 1)));
            }

            var parsed = new GameOptions();
            // TryAdd checks every pair; on failure, options is still Empty.
            if (!parsed.TryAdd(pairs, out why))
            {
                return false;
            }

            options = parsed;
            return true;
        }

        public override string ToString()
        {
            var parts = new string[_pairs.Count];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = _pairs[i].Key + "=" + _pairs[i].Value;
            }

            // The output is the text TryParse reads, so the two round-trip.
            return string.Join(";", parts);
        }

        private bool TryAdd(IEnumerable<KeyValuePair<string, string>> pairs, out string why)
        {
            foreach (var pair in pairs)
            {
                if (!IsPlain(pair.Key) || !IsPlain(pair.Value))
                {
                    why = $"«{pair.Key}={pair.Value}»: ключ и значение не пустые и без '=' и ';'.";
                    return false;
                }

                // The duplicate check also sees pairs added earlier from the same input, so
                // "a=1;a=2" fails on the second pair.
                if (TryGet(pair.Key, out _))
                {
                    why = $"ключ «{pair.Key}» повторён.";
                    return false;
                }

                _pairs.Add(pair);
            }

            why = null;
            return true;
        }

        private static bool IsPlain(string text) =>
            !string.IsNullOrEmpty(text) && text.IndexOf('=') < 0 && text.IndexOf(';') < 0;
    }
}
