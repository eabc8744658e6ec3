/*
 * Lists every game event kind; DurakClientState applies each one and throws on any kind outside
 * this list.
 */
namespace Durak.Core.Game
{
    public enum DurakEventType
    {
        BottomCardRevealed,
        CardDrawn,
        FirstAttackerChosen,
        BoutStarted,
        Attacked,
        Defended,
        Transferred,
        TakeDeclared,
        ThrownIn,
        Passed,
        BeatOff,
        PickedUp,
        PlayerOut,
        GameEnded,
    }
}
