/*
 * Keeps one round's table as a list of attack/defence pairs and checks each move against the
 * limit, the trump and the state of the pairs. Every move pairs a Can query with an action that
 * calls Require on the same query, which throws InvalidOperationException when the query fails, so
 * callers can test a move before making it. Transfer is the only action that changes seats and the
 * defender hand count that Limit depends on. The bout checks nothing about who holds the cards.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Cards;
using Platform.Cards;

namespace Durak.Core.Bouts
{
    /// <summary>
    /// Seats are indices into the game's own list: the bout never decides who
    /// attacks next, only moves to a seat handed to it.
    /// </summary>
    public sealed class Bout
    {
        private readonly int _maxAttackCards;
        private readonly Suit? _trump;
        private readonly bool _transferEnabled;
        private readonly List<BoutPair> _pairs = new List<BoutPair>();
        /// <summary>
        /// Fixed at construction and changed only by Transfer; defences do not lower it.
        /// </summary>
        private int _defenderHandCount;

        public Bout(int attacker, int defender, int defenderHandCount, int maxAttackCards, Suit? trump, bool transferEnabled)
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
        /// Counts every pair, beaten or not. Example: a maximum of 6 and a defender holding 4 gives
        /// 4, so at most 4 attack cards in total this bout.
        /// </summary>
        public int Limit => Math.Min(_maxAttackCards, _defenderHandCount);
        /// <summary>
        /// True once any pair has a defence; from then on, transfers are refused.
        /// </summary>
        public bool DefenseStarted => _pairs.Exists(pair => pair.IsBeaten);
        /// <summary>
        /// False on an empty table, so an empty bout never counts as all beaten.
        /// </summary>
        public bool AllBeaten => _pairs.Count > 0 && _pairs.TrueForAll(pair => pair.IsBeaten);

        /// <summary>
        /// Yields pairs in play order, each attack card followed by its defence when there is one.
        /// </summary>
        public IEnumerable<Card> CardsOnTable()
        {
            foreach (BoutPair pair in _pairs)
            {
                yield return pair.Attack;
                if (pair.Defense.HasValue)
                {
                    yield return pair.Defense.Value;
                }
            }
        }

        /// <summary>
        /// Only the opening move: the table must be empty, and the cards must share one rank and
        /// have distinct ids.
        /// </summary>
        public bool CanAttack(IReadOnlyList<Card> cards) =>
            _pairs.Count == 0 && IsSameRankGroup(cards) && cards.Count <= Limit;

        public void Attack(IReadOnlyList<Card> cards)
        {
            Require(CanAttack(cards), "Атаковать можно только в начале хода, картами одного достоинства и в пределах лимита.");
            AddAttackCards(cards);
        }

        /// <summary>
        /// The cards may differ in rank, as long as each rank already appears on the table as an
        /// attack or a defence. DefenderTook is not checked, so throw-ins remain possible after
        /// Take.
        /// </summary>
        public bool CanThrowIn(IReadOnlyList<Card> cards) =>
            IsDistinctNonEmpty(cards) && _pairs.Count + cards.Count <= Limit && AreRanksOnTable(cards);

        public void ThrowIn(IReadOnlyList<Card> cards)
        {
            Require(CanThrowIn(cards), "Подкидывать можно только достоинства со стола и в пределах лимита.");
            AddAttackCards(cards);
        }

        /// <summary>
        /// An out-of-range index returns false instead of throwing, so any index can be tested.
        /// </summary>
        public bool CanDefend(int pairIndex, Card card) =>
            !DefenderTook
            && pairIndex >= 0
            && pairIndex < _pairs.Count
            && !_pairs[pairIndex].IsBeaten
            && CardStrength.Beats(card, _pairs[pairIndex].Attack, _trump);

        public void Defend(int pairIndex, Card card)
        {
            Require(CanDefend(pairIndex, card), "Бить можно только небитую карту старшей той же масти или козырем.");
            _pairs[pairIndex] = new BoutPair(_pairs[pairIndex].Attack, card);
        }

        /// <summary>
        /// The new total is measured against the next defender's hand, not the current one, and the
        /// rank must match the first pair's attack. Example: two sevens on the table, one more
        /// seven and a next defender holding 2 gives 3 &gt; 2, so the transfer is refused.
        /// </summary>
        public bool CanTransfer(IReadOnlyList<Card> cards, int nextHandCount) =>
            _transferEnabled
            && !DefenderTook
            && !DefenseStarted
            && _pairs.Count > 0
            && IsSameRankGroup(cards)
            && cards[0].Rank == _pairs[0].Attack.Rank
            && _pairs.Count + (cards?.Count ?? 0) <= Math.Min(_maxAttackCards, nextHandCount);

        public void Transfer(IReadOnlyList<Card> cards, int nextDefender, int nextHandCount)
        {
            Require(CanTransfer(cards, nextHandCount), "Перевести можно до первой побитой карты, тем же достоинством и если у следующего хватит карт.");
            AddAttackCards(cards);
            // The defender who transferred becomes the attacker, and from here on Limit uses
            // nextHandCount.
            Attacker = Defender;
            Defender = nextDefender;
            _defenderHandCount = nextHandCount;
        }

        /// <summary>
        /// Needs at least one unbeaten pair, so a fully beaten table cannot be taken.
        /// </summary>
        public bool CanTake() => !DefenderTook && _pairs.Count > 0 && !AllBeaten;

        public void Take()
        {
            Require(CanTake(), "Брать можно, только пока на столе есть небитые карты.");
            DefenderTook = true;
        }

        private void AddAttackCards(IReadOnlyList<Card> cards)
        {
            foreach (Card card in cards)
            {
                // Each new card opens an unbeaten pair at the end, so existing pair indices keep
                // their meaning.
                _pairs.Add(new BoutPair(card, null));
            }
        }

        private bool AreRanksOnTable(IReadOnlyList<Card> cards)
        {
            for (int index = 0; index < cards.Count; index++)
            {
                if (!IsRankOnTable(cards[index].Rank))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches the rank against both halves of every pair.
        /// </summary>
        private bool IsRankOnTable(Rank rank)
        {
            for (int index = 0; index < _pairs.Count; index++)
            {
                BoutPair pair = _pairs[index];
                if (pair.Attack.Rank == rank || (pair.Defense.HasValue && pair.Defense.Value.Rank == rank))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects null, empty and repeated-id groups before comparing each rank with the first
        /// card's.
        /// </summary>
        private static bool IsSameRankGroup(IReadOnlyList<Card> cards)
        {
            if (!IsDistinctNonEmpty(cards))
            {
                return false;
            }
            foreach (Card card in cards)
            {
                if (card.Rank != cards[0].Rank)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Repeats are judged by CardId; a single card skips building the set.
        /// </summary>
        private static bool IsDistinctNonEmpty(IReadOnlyList<Card> cards)
        {
            if (cards == null || cards.Count == 0)
            {
                return false;
            }
            if (cards.Count == 1)
            {
                return true;
            }
            var ids = new HashSet<CardId>();
            foreach (Card card in cards)
            {
                if (!ids.Add(card.Id))
                {
                    return false;
                }
            }
            return true;
        }

        private static void Require(bool legal, string message)
        {
            if (!legal)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
