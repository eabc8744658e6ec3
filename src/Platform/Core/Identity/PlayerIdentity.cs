using System;

namespace Platform.Core.Identity
{
    /// <summary>
    /// Личность игрока на этом устройстве: не зависит от игры, комнаты и
    /// стола. Переживает перезапуск приложения.
    /// </summary>
    public readonly struct PlayerIdentity : IEquatable<PlayerIdentity>
    {
        /// <summary>Длина идентификатора: 32 hex-символа (GUID без дефисов).</summary>
        public const int IdLength = 32;

        /// <summary>
        /// Null only in a default-constructed value; the constructor never lets a null or malformed
        /// id through.
        /// </summary>
        public string Id { get; }
        public string Nickname { get; }

        /// <summary>
        /// The nickname is not checked here, so nickname rules must be applied before construction.
        /// </summary>
        public PlayerIdentity(string id, string nickname)
        {
            // Rejects uppercase too, so Guid.ToString("D") or "B" output fails; NewId uses "N",
            // which gives 32 lowercase hex characters.
            if (!IsValidId(id))
                throw new ArgumentException(
                    $"Идентификатор должен быть {IdLength} шестнадцатеричных символов, получено: {id ?? "null"}.",
                    nameof(id));

            Id = id;
            Nickname = nickname;
        }

        /// <summary>Личность заведена, т.е. задан идентификатор.</summary>
        public bool Exists => Id != null;

        /// <summary>Новый случайный идентификатор в подходящем формате.</summary>
        public static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Проверка формата: ровно 32 hex-символа в нижнем регистре.
        /// </summary>
        public static bool IsValidId(string id)
        {
            // Length is checked first, so the loop only ever sees exactly 32 characters.
            if (id == null || id.Length != IdLength)
                return false;

            foreach (char c in id)
            {
                // Plain character ranges keep the check culture-independent and ASCII-only.
                bool digit = c >= '0' && c <= '9';
                bool hex = c >= 'a' && c <= 'f';
                if (!digit && !hex)
                    return false;
            }
            return true;
        }

        // ------------------------------------------------------------
        // Равенство по значению

        public bool Equals(PlayerIdentity other) =>
            Id == other.Id && Nickname == other.Nickname;

        /// <summary>
        /// Equality and hash both include the nickname, so a renamed player compares unequal to the
        /// old value.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is PlayerIdentity other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Id, Nickname);

        public override string ToString() =>
            Exists ? $"{Nickname} ({Id})" : "личность не заведена";
    }
}
