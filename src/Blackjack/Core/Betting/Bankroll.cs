using System;
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;

namespace Blackjack.Core.Betting
{
    /// <summary>Баланс одного игрока. Просто деньги, никакой UI-логики внутри.</summary>
    public sealed class Bankroll
    {
        public Bankroll(int startingAmount)
        {
            if (startingAmount < 0)
                throw new ArgumentOutOfRangeException(nameof(startingAmount),
                    startingAmount, "Начальная сумма не может быть отрицательной.");

            Amount = startingAmount;
        }

        public int Amount { get; private set; }

        public bool CanAfford(int amount)
        {
            if (amount < 0)
                throw new ArgumentOutOfRangeException(nameof(amount),
                    amount, "Сумма не может быть отрицательной.");

            return Amount >= amount;
        }

        /// <summary>Списать. Если денег не хватает, бросает исключение.</summary>
        public void Withdraw(int amount)
        {
            // CanAfford throws on a negative amount, so Withdraw never adds money.
            if (!CanAfford(amount))
                throw new InvalidOperationException(
                    $"Не хватает денег: остаток {Amount}, требуется {amount}.");

            // Amount never goes below zero, because the withdrawal is checked against the balance
            // first.
            Amount -= amount;
        }

        public void Deposit(int amount)
        {
            if (amount < 0)
                throw new ArgumentOutOfRangeException(nameof(amount),
                    amount, "Сумма не может быть отрицательной.");

            // There is no upper limit; int overflow is left unchecked here.
            Amount += amount;
        }
    }

    /// <summary>Ставка текущего круга (без страховки и без сдвоенных рук).</summary>
    public readonly struct Bet : IEquatable<Bet>
    {
        public int Amount { get; }

        public Bet(int amount)
        {
            if (amount <= 0)
                throw new ArgumentOutOfRangeException(nameof(amount),
                    amount, "Ставка должна быть больше нуля.");

            Amount = amount;
        }

        /// <summary>Дабл: со стола ещё +Amount.</summary>
        public Bet Doubled() => new Bet(Amount * 2);

        public bool Equals(Bet other) => Amount == other.Amount;

        public override bool Equals(object obj) => obj is Bet bet && Equals(bet);

        /// <summary>
        /// Equal bets have equal amounts, so using the amount as the hash is consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode() => Amount;

        public override string ToString() => Amount.ToString();

        public static bool operator ==(Bet left, Bet right) => left.Equals(right);

        public static bool operator !=(Bet left, Bet right) => !left.Equals(right);
    }

    /// <summary>
    /// Итог расчёта: сколько игрок выложил на стол и сколько к нему вернулось.
    /// </summary>
    public readonly struct Payout
    {
        /// <summary>Деньги, которые игрок выложил на стол (включая дабл и страховку).</summary>
        public int Wagered { get; }

        /// <summary>Деньги, которые к нему вернулись со стола (включая свою ставку обратно).</summary>
        public int Returned { get; }

        public Payout(int wagered, int returned)
        {
            // Values are not validated, so any wagered/returned pair is accepted; Net can be
            // negative.
            Wagered = wagered;
            Returned = returned;
        }

        /// <summary>Чистая прибыль/убыток: Returned - Wagered.</summary>
        public int Net => Returned - Wagered;

        public override string ToString() =>
            $"поставлено {Wagered}, возврат {Returned}, итог {Net:+#;-#;0}";
    }

    /// <summary>
    /// Расчёт выплат как чистая функция: на вход итог руки, ставка и правила,
    /// на выход сумма. Баланс от этого не меняется.
    /// </summary>
    public static class PayoutCalculator
    {
        private const int InsuranceWinNumerator = 2; // 2:1 за страховку

        /// <summary>
        /// Выплата по основной ставке (включая дабл, если он был).
        /// <c>outcome</c> обязан быть уже решённым — <c>HandOutcome.Undecided</c>
        /// тут бросает исключение.
        /// </summary>
        public static Payout Settle(HandOutcome outcome, Bet bet, RulesConfig rules)
        {
            if (rules == null)
                throw new ArgumentNullException(nameof(rules));

            int stake = bet.Amount;

            switch (outcome)
            {
                case HandOutcome.Blackjack:
                    // Payout returns the stake plus the blackjack win: 3:2 on 10 gives wagered 10,
                    // returned 25, net +15.
                    return new Payout(stake, stake + GetBlackjackWin(stake, rules.Payout));

                case HandOutcome.Win:
                    // Ставка + равный ей выигрыш.
                    return new Payout(stake, stake * 2);

                case HandOutcome.Push:
                    return new Payout(stake, stake);

                case HandOutcome.Surrendered:
                    // Integer halving rounds down: a stake of 15 returns 7, so the player loses 8
                    // on surrender.
                    return new Payout(stake, stake / 2);

                case HandOutcome.Lose:
                case HandOutcome.Bust:
                    // Lose and Bust pay the same; only the reason the hand lost differs.
                    return new Payout(stake, 0);

                case HandOutcome.Undecided:
                    throw new InvalidOperationException(
                        "Рука ещё не сыграна, считать выплату нечего.");

                default:
                    throw new ArgumentOutOfRangeException(nameof(outcome),
                        outcome, "Неизвестный итог руки.");
            }
        }

        /// <summary>
        /// Выплата за страховку: 2:1, и только если у дилера блэкджек.
        /// Если блэкджека у дилера нет, страховка сгорает. При выигрыше возвращается
        /// сама страховка плюс выигрыш 2:1 (возврат = insurance + insurance*2).
        /// </summary>
        public static Payout SettleInsurance(int insuranceAmount, bool dealerHasBlackjack)
        {
            if (insuranceAmount <= 0)
                throw new ArgumentOutOfRangeException(nameof(insuranceAmount),
                    insuranceAmount, "Страховка должна быть больше нуля.");

            // With a dealer blackjack, 5 of insurance returns 5 + 10 = 15, net +10; otherwise it
            // returns 0, net -5.
            int returned = dealerHasBlackjack
                ? insuranceAmount + insuranceAmount * InsuranceWinNumerator
                : 0;

            return new Payout(insuranceAmount, returned);
        }

        private static int GetBlackjackWin(int wagered, BlackjackPayout payout)
        {
            switch (payout)
            {
                case BlackjackPayout.ThreeToTwo:
                    // Integer division truncates the win: 3:2 on 15 gives 22 rather than 22.5, and
                    // 6:5 on 7 gives 8. The multiply comes first so that 3:2 on 10 gives 15, not
                    // 10.
                    return wagered * 3 / 2;

                case BlackjackPayout.SixToFive:
                    return wagered * 6 / 5;

                case BlackjackPayout.EvenMoney:
                    return wagered;

                default:
                    throw new ArgumentOutOfRangeException(nameof(payout),
                        payout, "Неизвестное правило выплаты.");
            }
        }
    }
}
