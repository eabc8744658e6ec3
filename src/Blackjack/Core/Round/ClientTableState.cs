/*
 * Картина раунда у клиента, собранная только из событий раунда: карты дилера и сколько из них
 * закрыто, ставки, руки мест с их итогами и чьего решения сейчас ждут. Табло и отладочная панель
 * рисуют стол отсюда.
 */
using System.Collections.Generic;
using Blackjack.Core.Hands;
using Platform.Cards;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Rebuilds a client's picture of a Blackjack round by passing each RoundEvent to Apply, which
    /// updates the dealer cards, the bets, each seat's list of hands and the three awaited-seat
    /// indices. RoundStarted wipes all of it. BetPlaced opens a seat's first hand, and the later
    /// CardDealt, HandSplit and HandSettled events index into those hands. Events must therefore
    /// arrive in round order: a card, split or settlement for a seat with no placed bet throws
    /// KeyNotFoundException.
    /// </summary>
    public sealed class ClientTableState
    {
        /// <summary>
        /// One hand of a seat. A split inserts another one right after it in the seat's list.
        /// </summary>
        private sealed class HandState
        {
            public readonly List<Card> Cards = new List<Card>();
            /// <summary>
            /// Stays at the HandOutcome default until a HandSettled event for this hand arrives.
            /// </summary>
            public HandOutcome Outcome;
        }

        private readonly List<Card> _dealerCards = new List<Card>();
        private readonly Dictionary<int, int> _bets = new Dictionary<int, int>();
        /// <summary>
        /// Maps a seat number to its hands in table order; the handIndex of events and getters
        /// indexes this list.
        /// </summary>
        private readonly Dictionary<int, List<HandState>> _hands = new Dictionary<int, List<HandState>>();

        public IReadOnlyList<Card> DealerCards => _dealerCards;

        /// <summary>Закрытые карты дилера, пришедшие без ранга.</summary>
        public int HiddenDealerCards { get; private set; }

        /// <summary>Ставка места на этот раунд, ключ — номер места.</summary>
        public IReadOnlyDictionary<int, int> Bets => _bets;

        public bool IsRoundRunning { get; private set; }

        // -1 (RoundEvent.DealerSeatIndex) — никого не ждём.
        public int AwaitingBetSeatIndex { get; private set; } = RoundEvent.DealerSeatIndex;
        public int AwaitingInsuranceSeatIndex { get; private set; } = RoundEvent.DealerSeatIndex;
        public int ActiveSeatIndex { get; private set; } = RoundEvent.DealerSeatIndex;

        /// <summary>
        /// Only face-up cards are in _dealerCards, so the total leaves out the hole card until
        /// HoleCardRevealed adds it.
        /// </summary>
        public int GetVisibleDealerTotal() => HandValue.GetBestValue(_dealerCards);

        public int GetHandCount(int seatIndex) =>
            _hands.TryGetValue(seatIndex, out List<HandState> hands) ? hands.Count : 0;

        /// <summary>
        /// Throws for a seat with no bet or a handIndex out of range, so call GetHandCount first.
        /// </summary>
        public IReadOnlyList<Card> GetHandCards(int seatIndex, int handIndex) => _hands[seatIndex][handIndex].Cards;

        public HandOutcome GetOutcome(int seatIndex, int handIndex) => _hands[seatIndex][handIndex].Outcome;

        public void Apply(RoundEvent e)
        {
            switch (e.Type)
            {
                case RoundEventType.RoundStarted:
                    _dealerCards.Clear();
                    HiddenDealerCards = 0;
                    _bets.Clear();
                    _hands.Clear();
                    IsRoundRunning = true;
                    ClearAwaited();
                    break;
                case RoundEventType.BetRequested:
                    AwaitingBetSeatIndex = e.SeatIndex;
                    break;
                case RoundEventType.BetPlaced:
                    // A second BetPlaced for the same seat overwrites the bet and replaces its
                    // hands with one fresh empty hand.
                    _bets[e.SeatIndex] = e.Amount;
                    // Как Seat.PlaceInitialBet: ставка заводит первую руку.
                    _hands[e.SeatIndex] = new List<HandState> { new HandState() };
                    AwaitingBetSeatIndex = RoundEvent.DealerSeatIndex;
                    break;
                case RoundEventType.CardDealt:
                    // Dealing means betting is over, so a leftover bet wait is dropped.
                    AwaitingBetSeatIndex = RoundEvent.DealerSeatIndex;
                    // A seat's card is always added with its rank. A dealer card without one
                    // (HasCard false) only raises the hidden count.
                    if (e.SeatIndex != RoundEvent.DealerSeatIndex)
                        _hands[e.SeatIndex][e.HandIndex].Cards.Add(e.Card);
                    else if (e.HasCard)
                        _dealerCards.Add(e.Card);
                    else
                        HiddenDealerCards++;
                    break;
                case RoundEventType.HoleCardRevealed:
                    // Moves one card from hidden to visible: for example, 1 hidden and [10]
                    // visible becomes 0 hidden and [10, 6], and GetVisibleDealerTotal now counts
                    // the 6.
                    HiddenDealerCards--;
                    _dealerCards.Add(e.Card);
                    ClearAwaited();
                    break;
                case RoundEventType.InsuranceRequested:
                    AwaitingInsuranceSeatIndex = e.SeatIndex;
                    break;
                case RoundEventType.InsuranceTaken:
                    AwaitingInsuranceSeatIndex = RoundEvent.DealerSeatIndex;
                    break;
                case RoundEventType.TurnStarted:
                    AwaitingInsuranceSeatIndex = RoundEvent.DealerSeatIndex;
                    ActiveSeatIndex = e.SeatIndex;
                    break;
                case RoundEventType.HandSplit:
                    // Как Seat.SplitHand: вторая карта уходит в новую руку сразу за исходной.
                    List<HandState> hands = _hands[e.SeatIndex];
                    List<Card> source = hands[e.HandIndex].Cards;
                    var split = new HandState();
                    // For example, source [8♠, 8♥] at index 0 becomes [8♠], and the new hand [8♥]
                    // goes in at index 1, shifting any later hands up by one.
                    split.Cards.Add(source[source.Count - 1]);
                    source.RemoveAt(source.Count - 1);
                    hands.Insert(e.HandIndex + 1, split);
                    break;
                case RoundEventType.HandSettled:
                    _hands[e.SeatIndex][e.HandIndex].Outcome = e.Outcome;
                    // A settled hand ends any turn or wait still shown.
                    ClearAwaited();
                    break;
                case RoundEventType.RoundEnded:
                    IsRoundRunning = false;
                    ClearAwaited();
                    break;
            }
        }

        private void ClearAwaited()
        {
            AwaitingBetSeatIndex = RoundEvent.DealerSeatIndex;
            AwaitingInsuranceSeatIndex = RoundEvent.DealerSeatIndex;
            ActiveSeatIndex = RoundEvent.DealerSeatIndex;
        }
    }
}
