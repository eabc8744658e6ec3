using System;
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;
using Platform.Cards;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Что источник действий видит в свой ход: место, руку, карту дилера
    /// наверху. Данные хода, не состояние — сеть получает их так же, как
    /// консоль, из одного описания.
    /// </summary>
    public readonly struct TurnContext
    {
        public TurnContext(Seat seat, int handIndex, Card dealerUpCard, RulesConfig rules)
        {
            // Seat and rules are required. The up card is a value and is passed as given.
            this.Seat = seat ?? throw new ArgumentNullException(nameof(seat));
            this.Rules = rules ?? throw new ArgumentNullException(nameof(rules));
            HandIndex = handIndex;
            DealerUpCard = dealerUpCard;
        }

        public Seat Seat { get; }
        public int HandIndex { get; }
        public Card DealerUpCard { get; }
        public RulesConfig Rules { get; }

        /// <summary>
        /// Read each time, so it reflects the hand as it stands at the moment of reading, including
        /// cards dealt since.
        /// </summary>
        public Hand Hand => Seat.GetHand(HandIndex);

        /// <summary>
        /// Удобный фасад над одним проверщиком: все чтения идут в
        /// <see cref="ActionValidator"/>, иначе ctx.IsAllowed и ActionValidator.IsAllowed
        /// разойдутся в первом же эдге.
        /// </summary>
        public bool IsAllowed(PlayerAction action) =>
            ActionValidator.IsAllowed(action, Seat, HandIndex, Rules);
    }
}
