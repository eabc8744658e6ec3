using System;
using System.Collections.Generic;
using Blackjack.Core.Betting;
using Blackjack.Core.Hands;
using Platform.Cards;

namespace Blackjack.Core.Round
{
    /// <summary>
    /// Место за столом: банк, руки, страховка и источник решений.
    /// </summary>
    public sealed class Seat
    {
        /// <summary>
        /// Order matters: split hands are inserted after their source, and the state machine plays
        /// them by index.
        /// </summary>
        private readonly List<Hand> _hands = new List<Hand>();

        public Seat(int index, Bankroll bankroll)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index), index, "Номер места не может быть отрицательным.");
            Index = index;
            Bankroll = bankroll ?? throw new ArgumentNullException(nameof(bankroll));
        }

        public int Index { get; }
        public Bankroll Bankroll { get; }

        public IActionProvider Provider { get; set; }

        public IReadOnlyList<Hand> Hands => _hands;

        /// <summary>
        /// Размер страховки на этом раунде, или ноль. Страховка живёт отдельно
        /// от рук: разыгрывание руки её не видит, и расчёт руки она не трогает.
        /// </summary>
        public int InsuranceAmount { get; private set; }

        /// <summary>
        /// A seat plays this round exactly when a bet created its first hand.
        /// </summary>
        public bool IsPlaying => _hands.Count > 0;

        /// <summary>
        /// Ставит начальную ставку: списывает её из банка и заводит первую руку.
        /// </summary>
        public void PlaceInitialBet(Bet bet)
        {
            if (IsPlaying)
                throw new InvalidOperationException("Место уже играет: ставка на этот раунд сделана.");

            // Withdrawal happens before the hand exists, so a failed withdrawal leaves the seat
            // not playing.
            Bankroll.Withdraw(bet.Amount);
            _hands.Add(new Hand(bet));
        }

        /// <summary>
        /// Разделяет руку: новая получает вторую карту исходной и такую же ставку,
        /// списанную из банка.
        /// </summary>
        public int SplitHand(int handIndex)
        {
            Hand original = GetHand(handIndex);
            if (original.Cards.Count != 2)
                throw new InvalidOperationException("Сплит возможен только на двух картах.");

            // Money is withdrawn before the cards move, so a failure leaves the original hand
            // intact.
            Bankroll.Withdraw(original.Bet.Amount);
            Card parted = original.TakeLastCard();
            var newHand = new Hand(original.Bet, isFromSplit: true);
            newHand.AddCard(parted);
            // Both halves are marked as split, so neither can count as a natural.
            original.MarkFromSplit();

            // The new hand goes right after the source. Indices of any later hands move up by one.
            int at = handIndex + 1;
            _hands.Insert(at, newHand);
            return at;
        }

        public void DoubleHand(int handIndex)
        {
            Hand hand = GetHand(handIndex);
            // The hand's current stake is withdrawn again, and MarkDoubled then doubles the
            // recorded bet.
            Bankroll.Withdraw(hand.Bet.Amount);
            hand.MarkDoubled();
        }

        /// <summary>
        /// Ставит страховку на этом раунде. Страховка — отдельная ставка вдобавок к
        /// ставкам рук: вычитается из банка сразу.
        /// </summary>
        public void TakeInsurance(int amount)
        {
            // At most one insurance per round. EndRound resets it to zero.
            if (InsuranceAmount != 0)
                throw new InvalidOperationException("Страховка на этом раунде уже взята.");
            if (amount <= 0)
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "Страховка должна быть больше нуля.");

            Bankroll.Withdraw(amount);
            InsuranceAmount = amount;
        }

        /// <summary>
        /// Зачисляет в банк всё, что вернул расчёт (<see cref="Payout.Returned"/>).
        /// </summary>
        public void ApplyPayout(Payout payout)
        {
            Bankroll.Deposit(payout.Returned);
        }

        /// <summary>
        /// Сбрасывает руки следующему раунду. Страховка ставится на каждый раунд заново.
        /// </summary>
        public void EndRound()
        {
            // Hands are cleared here, not at settlement, so results stay readable until the next
            // round starts.
            _hands.Clear();
            InsuranceAmount = 0;
        }

        public Hand GetHand(int handIndex)
        {
            if (handIndex < 0 || handIndex >= _hands.Count)
                throw new ArgumentOutOfRangeException(nameof(handIndex), handIndex, $"У места {Index} рук {_hands.Count}.");
            return _hands[handIndex];
        }
    }
}
