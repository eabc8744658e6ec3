/*
 * Показ раунда на столе: отдаёт событие тогда, когда стол его показал, а не когда оно пришло.
 * Табло и панель читают раунд только отсюда, чтобы не обгонять карты на столе.
 */
using System;

namespace Blackjack.Core.Round
{
    public interface IRoundPresentation
    {
        event Action<RoundEvent> EventReceived;
    }
}
