using System;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Любой источник событий раунда: <see cref="RoundFlow"/>, реплей, тест.
    /// UI знает об этом только через интерфейс, а не через конкретный класс.
    /// </summary>
    public interface IRoundEventSource
    {
        /// <summary>
        /// Called with each round event; subscribers learn of the round only through this event.
        /// </summary>
        event Action<RoundEvent> EventReceived;
    }
}
