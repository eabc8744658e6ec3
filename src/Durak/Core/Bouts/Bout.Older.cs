/*
 * Models one Durak bout: the attack/defense pairs on the table, who attacks and who defends, and
 * whether the defender has declared a take. Each action has a Can* check that returns a bool, and
 * the matching action method re-runs that check through Require, which throws
 * InvalidOperationException on an illegal move. The expected order is Attack on an empty table,
 * then Defend, Transfer or Take, then ThrowIn once every pair is beaten or the defender takes.
 * Transfer adds cards and moves the defender role to the next seat.
 */
using Durak.Core.Cards;
using System;
using System.Collections.Generic;
using Platform.Cards;

namespace Durak.Core.Bouts
{
    /// <summary>
    /// An attack card with an optional defense card. A null Defense means the pair is still
    /// unbeaten.
    /// </summary>
    public readonly struct BoutPair
    {
        public BoutPair(Card attack, Card? defense)
        {
            Attack = attack;
            Defense = defense;
        }

        public Card Attack { get; }

        public Card? Defense { get; }

        /// <summary>
        /// Only checks that a defense card is present. Defend is where the defense card is tested
        /// against the attack card.
        /// </summary>
        public bool IsBeaten => Defense.HasValue;
    }

    public sealed class Bout
    {
        private readonly int _maxAttackCards;
        private readonly Suit? _trump;
        private readonly bool _transferEnabled;
        /// <summary>
        /// Only the constructor and Transfer set this value, so Defend does not lower it while the
        /// defender plays cards.
        /// </summary>
        private int _defenderHandCount;
        private readonly List<BoutPair> _pairs = new List<BoutPair>();

        public Bout(
            int attacker,
            int defender,
            int defenderHandCount,
            int maxAttackCards,
            Suit? trump,
            bool transferEnabled)
        {
            Attacker = attacker;
            Defender = defender;
            _defenderHandCount = defenderHandCount;
            _maxAttackCards = maxAttackCards;
            _trump = trump;
            _transferEnabled = transferEnabled;
        }

        public int Attacker { get; private set; }

        public int Defender { get; private set; }

        public IReadOnlyList<BoutPair> Pairs => _pairs;

        public bool DefenderTook { get; private set; }

        /// <summary>
        /// For example, with 6 maximum attack cards and a defender holding 4 cards, the limit is 4.
        /// </summary>
        public int Limit => Math.Min(_maxAttackCards, _defenderHandCount);

        /// <summary>
        /// Becomes true as soon as any one pair is beaten. After that, CanTransfer refuses.
        /// </summary>
        public bool DefenseStarted => _pairs.Exists(pair => pair.IsBeaten);

        /// <summary>
        /// Returns false on an empty table, so ThrowIn cannot happen before the first attack.
        /// </summary>
        public bool AllBeaten => _pairs.Count > 0 && _pairs.TrueForAll(pair => pair.IsBeaten);

        /// <summary>
        /// Enumerated lazily in pair order, with each attack card before its defense card. It
        /// reflects the pairs as they are at the moment of enumeration.
        /// </summary>
        public IEnumerable<Card> CardsOnTable()
        {
            foreach (BoutPair pair in _pairs)
            {
                yield return pair.Attack;
                if (pair.Defense.HasValue)
                    yield return pair.Defense.Value;
            }
        }

        // Первая атака только картами одного достоинства.
        public bool CanAttack(IReadOnlyList<Card> cards)
        {
            // Null, empty or duplicate-id lists fail inside IsSameRankGroup.
            return _pairs.Count == 0 && IsSameRankGroup(cards) && cards.Count <= Limit;
        }

        public void Attack(IReadOnlyList<Card> cards)
        {
            Require(CanAttack(cards), "Атаковать можно только в начале хода, картами одного достоинства и в пределах лимита.");
            AddAttackCards(cards);
        }

        // Подкидывание — только достоинствами, что уже есть на столе, в пределах лимита
        // и лишь когда все карты побиты или защитник берёт.
        public bool CanThrowIn(IReadOnlyList<Card> cards)
        {
            // For example, with 3 pairs on the table and a limit of 5, at most 2 more cards pass.
            return (AllBeaten || DefenderTook)
                && IsDistinctNonEmpty(cards)
                && _pairs.Count + cards.Count <= Limit
                && AreRanksOnTable(cards);
        }

        public void ThrowIn(IReadOnlyList<Card> cards)
        {
            Require(
                CanThrowIn(cards),
                "Подкидывать можно только достоинства со стола, в пределах лимита и когда стол ждёт подкидывания.");
            AddAttackCards(cards);
        }

        public bool CanDefend(int pairIndex, Card card)
        {
            bool exists = pairIndex >= 0 && pairIndex < _pairs.Count;
            // An out-of-range index returns false instead of throwing.
            if (DefenderTook || !exists || _pairs[pairIndex].IsBeaten)
                return false;

            return CardStrength.Beats(card, _pairs[pairIndex].Attack, _trump);
        }

        public void Defend(int pairIndex, Card card)
        {
            Require(CanDefend(pairIndex, card), "Бить можно только небитую карту старшей той же масти или козырем.");
            // BoutPair is a readonly struct, so the list slot is replaced with a new pair.
            _pairs[pairIndex] = new BoutPair(_pairs[pairIndex].Attack, card);
        }

        // Перевод карт — до первой побитой, тем же достоинством, и если у следующего
        // защитника карт хватает на весь итоговый набор (включая уже атакующие).
        public bool CanTransfer(IReadOnlyList<Card> cards, int nextHandCount)
        {
            bool open = _transferEnabled
                && !DefenderTook
                && !DefenseStarted
                && _pairs.Count > 0;

            // The null-conditional keeps this line from throwing on null. A null list then fails
            // in IsSameRankGroup before cards[0] is read.
            int resultingTableCount = _pairs.Count + (cards?.Count ?? 0);
            return open
                && IsSameRankGroup(cards)
                && cards[0].Rank == _pairs[0].Attack.Rank
                && resultingTableCount <= Math.Min(_maxAttackCards, nextHandCount);
        }

        public void Transfer(IReadOnlyList<Card> cards, int nextDefender, int nextHandCount)
        {
            Require(
                CanTransfer(cards, nextHandCount),
                "Перевести можно до первой побитой карты, тем же достоинством и если у следующего хватит карт.");

            // The cards are added before the roles rotate. The old defender becomes the attacker,
            // and the limit now follows the new defender's hand.
            AddAttackCards(cards);
            Attacker = Defender;
            Defender = nextDefender;
            _defenderHandCount = nextHandCount;
        }

        public bool CanTake()
        {
            return !DefenderTook && _pairs.Count > 0 && !AllBeaten;
        }

        // После взятия защитник больше не бьёт, но подкидывать ещё можно.
        public void Take()
        {
            Require(CanTake(), "Брать можно, только пока на столе есть небитые карты.");
            // This blocks further Defend, Transfer and Take calls, and it opens ThrowIn even
            // though pairs remain unbeaten.
            DefenderTook = true;
        }

        private void AddAttackCards(IReadOnlyList<Card> cards)
        {
            foreach (Card card in cards)
                _pairs.Add(new BoutPair(card, null));
        }

        private bool AreRanksOnTable(IReadOnlyList<Card> cards)
        {
            foreach (Card card in cards)
            {
                bool seen = false;
                // Defense cards count too, so a rank that appears only among the beating cards can
                // still be thrown in.
                foreach (Card tableCard in CardsOnTable())
                    seen |= tableCard.Rank == card.Rank;
                if (!seen) return false;
            }
            return true;
        }

        private static bool IsSameRankGroup(IReadOnlyList<Card> cards)
        {
            if (!IsDistinctNonEmpty(cards)) return false;
            foreach (Card card in cards)
                if (card.Rank != cards[0].Rank) return false;
            return true;
        }

        private static bool IsDistinctNonEmpty(IReadOnlyList<Card> cards)
        {
            if (cards == null || cards.Count == 0) return false;
            var ids = new HashSet<CardId>();
            foreach (Card card in cards)
                if (!ids.Add(card.Id)) return false;
            return true;
        }

        private static void Require(bool legal, string message)
        {
            if (!legal) throw new InvalidOperationException(message);
        }
    }
}
