/*
 * Carries the values a client needs when a game begins, and strips private draw details before an
 * event reaches a given seat.
 */
using System;
using Durak.Core.Game;
using Platform.Cards;

namespace Durak.Core.Client
{
    /// <summary>
    /// Plain value holder: the constructor sets every property once, and nothing changes them
    /// afterwards.
    /// </summary>
    public readonly struct DurakGameStart
    {
        public DurakGameStart(int number, int playerCount, int deckCount, int viewer, bool isReplay)
        {
            Number = number;
            PlayerCount = playerCount;
            DeckCount = deckCount;
            Viewer = viewer;
            IsReplay = isReplay;
        }

        public int Number { get; }
        public int PlayerCount { get; }
        public int DeckCount { get; }
        public int Viewer { get; }
        public bool IsReplay { get; }
    }

    public static class DurakEventFilter
    {
        /// <summary>
        /// A personal draw carries its card until this runs: <c>CardDrawn</c>
        /// delivered whole would tell the table what the seat holds.
        /// </summary>
        public static DurakEvent ForViewer(DurakEvent gameEvent, int viewer)
        {
            // Public events, and private events that belong to the viewer, pass through unchanged.
            if (!gameEvent.IsPrivate || gameEvent.Seat == viewer)
            {
                return gameEvent;
            }
            if (gameEvent.Type == DurakEventType.CardDrawn)
            {
                // Keeps the seat but drops the card, which DurakClientState accepts for any seat
                // other than its viewer.
                return DurakEvent.HiddenCardDrawn(gameEvent.Seat);
            }
            // Any other private kind throws rather than passing its contents to another seat.
            throw new InvalidOperationException($"Неизвестно, как скрыть личное событие {gameEvent.Type}.");
        }
    }
}
