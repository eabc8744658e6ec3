/*
 * Reasons a nickname is refused, reported by ILocalPlayer.TryRename through problem.
 */
namespace Platform.Core.Identity
{
    /// <summary>Почему имя не принято.</summary>
    public enum NicknameProblem
    {
        None,
        Empty,
        TooShort,
        TooLong,
        ForbiddenCharacter,
    }
}
