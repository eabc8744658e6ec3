/*
 * Numbers the emotes as bytes and tells real emotes apart from None or out-of-range values.
 */
namespace Durak.Core.Client
{
    public enum DurakEmote : byte
    {
        None = 0,
        Nose = 1,
        Pistol = 2,
        MiddleFinger = 3,
        MiddleFingerToAll = 4,
    }

    public static class DurakEmotes
    {
        /// <summary>
        /// IsReal compares against this bound, so an emote numbered above it counts as not real.
        /// </summary>
        public const DurakEmote Last = DurakEmote.MiddleFingerToAll;

        public static bool IsReal(DurakEmote emote) =>
            emote > DurakEmote.None && emote <= Last;
    }
}
