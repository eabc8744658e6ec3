/*
 * Each RoundEvent is one immutable fact about a round, built only through the static factories
 * below, which all call the single constructor. A factory fills the fields its kind needs and puts
 * filler in the rest: Hit for the action, zero for the amount, Undecided for the outcome, a
 * default card with HasCard false, and NoHandIndex. Readers should therefore check Type first and
 * read only the fields that kind sets. RoundStateMachine appends these to its Events list in the
 * order things happen.
 */
using Blackjack.Core.Hands;
using Platform.Cards;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Факт игрового процесса: результат <see cref="RoundStateMachine.Advance"/>
    /// и то, что уходит клиенту в сетевом бою.
    ///
    /// Событие, а не мутация UI напрямую: сеть и анимация — два разных получателя
    /// одних и тех же фактов, и они не могут разойтись в представлении о раздаче.
    /// Каждое следующее действие добавляет сюда новое событие, а не новую форму доставки.
    /// </summary>
    public readonly struct RoundEvent
    {
        /// <summary>
        /// Minus one cannot match a real seat, because Seat's constructor rejects negative indices.
        /// It also marks round-wide events and, in the state machine, that no seat is being
        /// awaited.
        /// </summary>
        public const int DealerSeatIndex = -1;
        /// <summary>
        /// Bets, insurance and dealer cards carry this value, because they belong to a seat or to
        /// the dealer rather than to one hand.
        /// </summary>
        public const int NoHandIndex = -1;

        public RoundEvent(
            RoundEventType type,
            int seatIndex,
            int handIndex,
            Card card,
            bool hasCard,
            PlayerAction action,
            int amount,
            HandOutcome outcome)
        {
            Type = type;
            SeatIndex = seatIndex;
            HandIndex = handIndex;
            Card = card;
            HasCard = hasCard;
            Action = action;
            Amount = amount;
            Outcome = outcome;
        }

        public RoundEventType Type { get; }

        /// <summary><see cref="DealerSeatIndex"/> — карты дилера.</summary>
        public int SeatIndex { get; }

        /// <summary><see cref="NoHandIndex"/> — событие не про конкретную руку.</summary>
        public int HandIndex { get; }

        /// <summary><see cref="HasCard"/> задаёт, есть ли карта: у закрытой — нет.</summary>
        public Card Card { get; }
        /// <summary>
        /// Factories that have no card pass a default Card and false here. Read Card only when this
        /// is true.
        /// </summary>
        public bool HasCard { get; }

        /// <summary>
        /// Only PlayerActed sets this. Every other factory fills Hit, so Hit here means a hit only
        /// when Type is PlayerActed.
        /// </summary>
        public PlayerAction Action { get; }

        /// <summary>Сумма в минорных единицах: ставка, страховка, возврат.</summary>
        public int Amount { get; }

        /// <summary>
        /// Undecided in every event except HandSettled.
        /// </summary>
        public HandOutcome Outcome { get; }

        /// <summary>
        /// Round-wide events have no seat, so Simple stamps them with DealerSeatIndex.
        /// </summary>
        public static RoundEvent RoundStarted() => Simple(RoundEventType.RoundStarted);
        public static RoundEvent RoundEnded() => Simple(RoundEventType.RoundEnded);
        public static RoundEvent ShuffleRequired() => Simple(RoundEventType.ShuffleRequired);

        public static RoundEvent BetRequested(int seatIndex) =>
            new RoundEvent(RoundEventType.BetRequested, seatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent BetPlaced(int seatIndex, int amount) =>
            new RoundEvent(RoundEventType.BetPlaced, seatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, amount, HandOutcome.Undecided);

        public static RoundEvent CardDealt(int seatIndex, int handIndex, Card card) =>
            new RoundEvent(RoundEventType.CardDealt, seatIndex, handIndex, card, true,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        /// <summary>
        /// Shares the CardDealt type with a face-up card. HasCard false is what marks the dealer's
        /// hole card, which HoleCardRevealed later shows.
        /// </summary>
        public static RoundEvent HiddenCardDealt() =>
            new RoundEvent(RoundEventType.CardDealt, DealerSeatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent HoleCardRevealed(Card card) =>
            new RoundEvent(RoundEventType.HoleCardRevealed, DealerSeatIndex, NoHandIndex, card, true,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent InsuranceRequested(int seatIndex) =>
            new RoundEvent(RoundEventType.InsuranceRequested, seatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent InsuranceTaken(int seatIndex, int amount) =>
            new RoundEvent(RoundEventType.InsuranceTaken, seatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, amount, HandOutcome.Undecided);

        /// <summary>
        /// Amount holds what settlement returned to the bankroll, the same value Seat.ApplyPayout
        /// deposits.
        /// </summary>
        public static RoundEvent InsuranceSettled(int seatIndex, int returned) =>
            new RoundEvent(RoundEventType.InsuranceSettled, seatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, returned, HandOutcome.Undecided);

        public static RoundEvent TurnStarted(int seatIndex, int handIndex) =>
            new RoundEvent(RoundEventType.TurnStarted, seatIndex, handIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent PlayerActed(int seatIndex, int handIndex, PlayerAction action) =>
            new RoundEvent(RoundEventType.PlayerActed, seatIndex, handIndex, default, false,
                action, 0, HandOutcome.Undecided);

        /// <summary>
        /// HandIndex is the source hand. Seat.SplitHand inserts the new hand at sourceHandIndex +
        /// 1, so later indices on that seat shift up by one.
        /// </summary>
        public static RoundEvent HandSplit(int seatIndex, int sourceHandIndex) =>
            new RoundEvent(RoundEventType.HandSplit, seatIndex, sourceHandIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        public static RoundEvent HandFinished(int seatIndex, int handIndex) =>
            new RoundEvent(RoundEventType.HandFinished, seatIndex, handIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);

        /// <summary>
        /// The only factory that sets both Outcome and a returned Amount for a hand.
        /// </summary>
        public static RoundEvent HandSettled(int seatIndex, int handIndex, HandOutcome outcome, int returned) =>
            new RoundEvent(RoundEventType.HandSettled, seatIndex, handIndex, default, false,
                PlayerAction.Hit, returned, outcome);

        private static RoundEvent Simple(RoundEventType type) =>
            new RoundEvent(type, DealerSeatIndex, NoHandIndex, default, false,
                PlayerAction.Hit, 0, HandOutcome.Undecided);
    }
}
