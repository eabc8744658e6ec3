using System;
using Durak.Core.Game;

namespace Durak.Core.Client;

/// <summary>
/// Показ одного события партии конкретному месту без раскрытия чужой карты.
/// </summary>
public static class DurakEventFilter
{
    /// <summary>Заменяет личное событие на публичный факт, если viewer не равен адресату.</summary>
    public static DurakEvent ForViewer(DurakEvent gameEvent, int viewer)
    {
        // Public events, and private ones for their own seat, pass through unchanged.
        if (!gameEvent.IsPrivate || gameEvent.Seat == viewer)
            return gameEvent;

        if (gameEvent.Type == DurakEventType.CardDrawn)
            return DurakEvent.HiddenCardDrawn(gameEvent.Seat);

        // Any new private event type has to be added here, or it throws instead of leaking a card.
        throw new InvalidOperationException(
            $"Неизвестно, как скрыть личное событие {gameEvent.Type}.");
    }
}
