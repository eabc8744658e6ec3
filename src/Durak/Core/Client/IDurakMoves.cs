/*
 * Contract through which the client reads its own turn state and submits a decision.
 */
using Durak.Core.Game;

namespace Durak.Core.Client
{
    public interface IDurakMoves
    {
        bool IsMyTurn { get; }
        GamePhase MyTurnPhase { get; }
        DurakSeatOptions Options { get; }
        double MyTurnEndsAt { get; }
        bool LastMoveRejected { get; }

        void Submit(DurakDecision decision);
    }
}
