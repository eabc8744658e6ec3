/*
 * One move a seat hands to DurakGame: the kind, the cards it plays (never null) and, for a defence,
 * the index of the pair it beats. The factories copy the cards, so a reused buffer may be passed.
 */
using System;
using System.Collections.Generic;
using Platform.Cards;

namespace Durak.Core.Game
{
    public readonly struct DurakDecision
    {
        private readonly Card[] _cards;

        /// <summary>Собирает решение из всех полей; фабрики ниже и чтение из сети.</summary>
        public DurakDecision(DecisionKind kind, IReadOnlyList<Card> cards, int pairIndex)
        {
            Kind = kind;
            PairIndex = pairIndex;
            if (cards == null || cards.Count == 0)
            {
                _cards = Array.Empty<Card>();
                return;
            }
            _cards = new Card[cards.Count];
            for (var index = 0; index < _cards.Length; index++)
                _cards[index] = cards[index];
        }

        public DecisionKind Kind { get; }

        public IReadOnlyList<Card> Cards => _cards ?? Array.Empty<Card>();

        /// <summary>Пара, которую бьёт защита; −1 для остальных решений.</summary>
        public int PairIndex { get; }

        public static DurakDecision Attack(params Card[] cards) => new DurakDecision(DecisionKind.Attack, cards, -1);

        public static DurakDecision ThrowIn(params Card[] cards) => new DurakDecision(DecisionKind.ThrowIn, cards, -1);

        public static DurakDecision Transfer(params Card[] cards) => new DurakDecision(DecisionKind.Transfer, cards, -1);

        public static DurakDecision Defend(int pair, Card card) => new DurakDecision(DecisionKind.Defend, new[] { card }, pair);

        public static DurakDecision Take() => new DurakDecision(DecisionKind.Take, null, -1);

        public static DurakDecision Pass() => new DurakDecision(DecisionKind.Pass, null, -1);

        public override string ToString() =>
            Kind == DecisionKind.Defend ? $"{Kind} #{PairIndex} {Describe(Cards)}" : $"{Kind} {Describe(Cards)}".TrimEnd();

        private static string Describe(IReadOnlyList<Card> cards)
        {
            var parts = new string[cards.Count];
            for (var index = 0; index < parts.Length; index++)
                parts[index] = CardText.Short(cards[index]);
            return string.Join(" ", parts);
        }
    }
}
