/*
 * An invite link is the game's page address with the room code in its query, "?room=ABC123".
 * The lobby builds it for the clipboard; a player who opens it joins that room.
 */
namespace Platform.Core.Rooms
{
    /// <summary>Ссылка-приглашение: адрес страницы с кодом комнаты.</summary>
    public static class InviteLink
    {
        private const string Key = "room=";

        /// <summary>Reads the room code from a page address; false when there is none.</summary>
        public static bool TryRead(string pageUrl, out RoomCode code)
        {
            code = default;
            int at = FindValue(pageUrl, out int end);
            return at >= 0 && RoomCode.TryParse(pageUrl.Substring(at, end - at), out code);
        }

        /// <summary>Accepts a bare code or a link that carries one.</summary>
        public static bool TryReadCodeOrLink(string text, out RoomCode code) =>
            RoomCode.TryParse(text, out code) || TryRead(text, out code);

        /// <summary>
        /// The page address with this room's code; a code already in the address is replaced, the
        /// rest of the address is kept.
        /// </summary>
        public static string Build(string pageUrl, RoomCode code)
        {
            int at = FindValue(pageUrl, out int end);
            if (at >= 0)
            {
                return pageUrl.Substring(0, at) + code.ToPlainString() + pageUrl.Substring(end);
            }

            return pageUrl + (pageUrl.IndexOf('?') < 0 ? "?" : "&") + Key + code.ToPlainString();
        }

        /// <summary>Start and end of the code's value in the query, or -1.</summary>
        private static int FindValue(string pageUrl, out int end)
        {
            end = -1;
            int query = pageUrl == null ? -1 : pageUrl.IndexOf('?');
            if (query < 0)
            {
                return -1;
            }

            foreach (string part in pageUrl.Substring(query + 1).Split('&'))
            {
                query++;
                if (part.StartsWith(Key))
                {
                    end = query + part.Length;
                    return query + Key.Length;
                }

                query += part.Length;
            }

            return -1;
        }
    }
}
