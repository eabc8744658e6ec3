/*
 * Keeps the player's identity in PlayerPrefs, so it outlives a restart.
 */
using Platform.Core.Identity;
using UnityEngine;

namespace Platform.Net
{
    /// <summary>Личность в PlayerPrefs.</summary>
    public sealed class PrefsIdentityStorage : IIdentityStorage
    {
        /// <summary>
        /// Renaming either key makes stored identities unreadable, and LocalPlayer.Awake then
        /// creates a new id.
        /// </summary>
        private const string IdKey = "identity.id";
        private const string NicknameKey = "identity.nickname";

        public bool TryLoad(out PlayerIdentity identity)
        {
            identity = default;
            string id = PlayerPrefs.GetString(IdKey, string.Empty);
            // The stored nickname is checked against NicknameRules again, so a stored name that no
            // longer passes counts as no identity. The trimmed form is the one kept.
            if (!PlayerIdentity.IsValidId(id) || !NicknameRules.TryRead(PlayerPrefs.GetString(NicknameKey, string.Empty), out var nickname, out _))
                return false;

            identity = new PlayerIdentity(id, nickname);
            return true;
        }

        public void Save(PlayerIdentity identity)
        {
            PlayerPrefs.SetString(IdKey, identity.Id);
            PlayerPrefs.SetString(NicknameKey, identity.Nickname);
            // PlayerPrefs.Save writes to disk at once, so the identity survives even if the app
            // does not quit cleanly.
            PlayerPrefs.Save();
        }

        public void Clear()
        {
            PlayerPrefs.DeleteKey(IdKey);
            PlayerPrefs.DeleteKey(NicknameKey);
            PlayerPrefs.Save();
        }
    }
}
