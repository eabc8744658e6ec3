using System;
using System.Collections.Generic;
using Blackjack.Core.Betting;
using Platform.Cards;

namespace Blackjack.Core.Hands
{
    /// <summary>
    /// Одна рука: карты, ставка и то, удвоена ли она и сдалась ли.
    /// Ничего о банке и не знает: банк ведает деньгами, рука — только своими картами.
    /// </summary>
    public sealed class Hand
    {
        private readonly List<Card> _cards = new List<Card>();

        public Hand(Bet bet, bool isFromSplit = false)
        {
            Bet = bet;
            IsFromSplit = isFromSplit;
        }

        public IReadOnlyList<Card> Cards => _cards;

        /// <summary>
        /// Удвоение заменяет ставку на большую, поэтому ставка живёт в руке.
        /// </summary>
        public Bet Bet { get; private set; }

        public bool IsFromSplit { get; private set; }
        public bool IsDoubled { get; private set; }
        public bool IsSurrendered { get; private set; }

        /// <summary>
        /// Ход по руке окончен: её больше не спрашивают, и карт она больше не получает.
        /// </summary>
        public bool IsFinished { get; private set; }

        public int Total => HandValue.GetBestValue(_cards);
        public bool IsSoft => HandValue.IsSoft(_cards);

        public bool IsBust => HandValue.IsBust(_cards);

        /// <remarks>
        /// Только двадцать одно в двух картах с самого начала, не после сплита.
        /// </remarks>
        public bool IsNatural => _cards.Count == 2 && !IsFromSplit && Total == HandValue.MaxValue;

        public void AddCard(Card card)
        {
            // A finished hand never takes cards. Split and double rely on this to stop extra
            // draws.
            if (IsFinished)
                throw new InvalidOperationException("Рука уже завершена, карту добавить нельзя.");
            _cards.Add(card);
            // A bust ends the hand immediately, so the caller cannot ask it for another decision.
            if (IsBust)
                IsFinished = true;
        }

        /// <summary>
        /// Снимает последнюю карту: из неё сплит делает вторую руку.
        /// </summary>
        public Card TakeLastCard()
        {
            if (_cards.Count == 0)
                throw new InvalidOperationException("Рука пуста, снимать нечего.");

            Card last = _cards[_cards.Count - 1];
            // Only the last card is removed, so after a split the original keeps its first card.
            _cards.RemoveAt(_cards.Count - 1);
            return last;
        }

        public void MarkFromSplit() => IsFromSplit = true;

        /// <summary>
        /// Удваивает ставку руки; после удвоения рука получает одну карту и заканчивается.
        /// </summary>
        public void MarkDoubled()
        {
            if (IsFinished)
                throw new InvalidOperationException("Рука уже завершена, удвоить нельзя.");
            // A second double would raise the stake again for the same hand.
            if (IsDoubled)
                throw new InvalidOperationException("Рука уже удвоена.");

            IsDoubled = true;
            Bet = Bet.Doubled();
        }

        public void MarkSurrendered()
        {
            if (IsFinished)
                throw new InvalidOperationException("Рука уже завершена, сдаться нельзя.");

            IsSurrendered = true;
            // Surrender finishes the hand, so it is skipped and never drawn to again.
            IsFinished = true;
        }

        /// <summary>
        /// Ход окончен без дополнительной карты. Перебор завершает руку сам,
        /// в <see cref="AddCard"/>.
        /// </summary>
        public void MarkFinished() => IsFinished = true;
    }
}
