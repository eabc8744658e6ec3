/*
 * Defines the shared game vocabulary: the phases of play, the kinds of decision a player submits,
 * and the events a game reports. It also declares the decider interface, which is handed a
 * DurakTurn and reports whether it produced a DurakDecision.
 */
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Game
{
    public enum GamePhase
    {
        Idle,
        Attack,
        Defense,
        ThrowIn,
        Finished,
    }

    public enum DecisionKind
    {
        Attack,
        Defend,
        Transfer,
        Take,
        ThrowIn,
        Pass,
    }

    public enum DurakEventType
    {
        BottomCardRevealed,
        CardDrawn,            // добор из колоды
        FirstAttackerChosen,
        BoutStarted,
        Attacked,
        Defended,
        Transferred,
        TakeDeclared,
        ThrownIn,
        Passed,
        BeatOff,              // отбой
        PickedUp,             // взял
        PlayerOut,
        GameEnded,
    }

    public interface IDurakDecider
    {
        bool TryDecide(DurakTurn turn, out DurakDecision decision);
    }
}
