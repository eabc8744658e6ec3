using Durak.Core.Game;
using System;

namespace Durak.Core.Client
{
    public interface IDurakMoves
    {
        bool IsMyTurn { get; }

        GamePhase MyTurnPhase { get; }

        /// Local-clock second the move timer runs out.
        double MyTurnEndsAt { get; }

        bool LastMoveRejected { get; }

        void Submit(DurakDecision decision);
    }

    public interface IDurakTableSource
    {
        /// <summary>
        /// Read this again after ClientStateChanged; the event carries no data.
        /// </summary>
        DurakClientState ClientState { get; }

        int ClientPlayerCount { get; }

        /// Raised whenever the state changes.
        event Action ClientStateChanged;

        event Action<DurakGameStart> GameStarted;

        /// Every event after the one that started the game, in order.
        event Action<DurakEvent, bool> EventReceived;
    }
}
