/*
 * Settings enums for a game: the deck size, who may throw in, and whether there is a single trump
 * suit.
 */
namespace Durak.Core.Rules
{
    public enum DeckSize
    {
        /// <summary>
        /// Each value equals the deck's card count.
        /// </summary>
        Small36 = 36,
        Full52 = 52,
    }

    public enum ThrowInMode
    {
        /// <summary>
        /// Every seat but the defender throws in.
        /// </summary>
        Everyone,

        /// <summary>
        /// Only the defender's two neighbors; everyone else's throw-in option
        /// is off.
        /// </summary>
        Neighbors,
    }

    public enum TrumpMode
    {
        Single,
        None,
    }

}
