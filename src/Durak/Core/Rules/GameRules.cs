/*
 * Table-setup options: the deck size, whose values equal the card count; the throw-in mode; and
 * the trump mode.
 */
namespace Durak.Core.Rules
{
    public enum DeckSize
    {
        Small36 = 36,
        Full52 = 52,
    }

    public enum ThrowInMode
    {
        Everyone = 0,
        Neighbors = 1,
    }

    public enum TrumpMode
    {
        Single = 0,
        None = 1,
    }
}
