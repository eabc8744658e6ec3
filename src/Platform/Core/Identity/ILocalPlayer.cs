using System;

namespace Platform.Core.Identity
{
    /// <summary>
    /// Личность этого устройства и её переименование.
    /// </summary>
    public interface ILocalPlayer
    {
        /// <summary>
        /// The id stays the same across renames; only the nickname changes.
        /// </summary>
        PlayerIdentity Identity { get; }

        /// <summary>Ник изменён, идентификатор прежний.</summary>
        event Action Renamed;

        /// <summary>Переименовать; problem — причина отказа.</summary>
        bool TryRename(string nickname, out NicknameProblem problem);
    }

    /// <summary>
    /// Справочник имён игроков.
    /// </summary>
    public interface IPlayerDirectory
    {
        /// <summary>Имя игрока по номеру соединения.</summary>
        bool TryGetNickname(int clientId, out string nickname);
    }
}
