/*
 * The rules a nickname must pass before it is kept: trimmed, two to sixteen characters, letters,
 * digits, space, dash and underscore only. IdentityHud states the same numbers to the player.
 */
namespace Platform.Core.Identity
{
    /// <summary>Правила ника.</summary>
    public static class NicknameRules
    {
        public const int MinLength = 2;
        public const int MaxLength = 16;

        /// <summary>False with the reason when the trimmed text is no nickname.</summary>
        public static bool TryRead(string text, out string nickname, out NicknameProblem problem)
        {
            nickname = (text ?? string.Empty).Trim();
            problem = NicknameProblem.None;
            if (nickname.Length == 0)
                problem = NicknameProblem.Empty;
            else if (nickname.Length < MinLength)
                problem = NicknameProblem.TooShort;
            else if (nickname.Length > MaxLength)
                problem = NicknameProblem.TooLong;
            else
            {
                foreach (char c in nickname)
                {
                    if (!char.IsLetterOrDigit(c) && c != ' ' && c != '-' && c != '_')
                        problem = NicknameProblem.ForbiddenCharacter;
                }
            }

            return problem == NicknameProblem.None;
        }
    }
}
