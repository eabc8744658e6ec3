/*
 * One fact of a game as DurakGame logs it and clients replay it: the kind, the seat that acted
 * (-1 for none), a second seat (Target), a number (pair index or finishing place) and the cards.
 * Factories copy the card lists they are given, so later changes to a hand or the table do not
 * reach a logged event. Only a CardDrawn with its card is private.
 */
using System;
using System.Collections.Generic;
using Platform.Cards;

namespace Durak.Core.Game
{
    public readonly struct DurakEvent
    {
        private readonly Card[] _cards;

        /// <summary>Собирает событие из всех полей; фабрики ниже и чтение из сети.</summary>
        public DurakEvent(DurakEventType type, int seat, int target, int number, IReadOnlyList<Card> cards, bool isPrivate)
        {
            Type = type;
            Seat = seat;
            Target = target;
            Number = number;
            _cards = Copy(cards);
            IsPrivate = isPrivate;
        }

        public DurakEventType Type { get; }

        /// <summary>Место, которое сходило; −1, если события места нет.</summary>
        public int Seat { get; }

        /// <summary>Второе место: защитник начала хода или перевода; −1, если его нет.</summary>
        public int Target { get; }

        /// <summary>Номер пары для Defended, место выбывшего для PlayerOut.</summary>
        public int Number { get; }

        /// <summary>Никогда не null.</summary>
        public IReadOnlyList<Card> Cards => _cards ?? Array.Empty<Card>();

        /// <summary>Добор со своей картой: чужим местам показывают его без карты.</summary>
        public bool IsPrivate { get; }

        public static DurakEvent BottomCardRevealed(Card card) => Of(DurakEventType.BottomCardRevealed, -1, new[] { card });

        public static DurakEvent CardDrawn(int seat, Card card) =>
            new DurakEvent(DurakEventType.CardDrawn, seat, -1, 0, new[] { card }, true);

        public static DurakEvent HiddenCardDrawn(int seat) => Of(DurakEventType.CardDrawn, seat, null);

        /// <summary>Показанный младший козырь в Cards; без карт при жребии.</summary>
        public static DurakEvent FirstAttackerChosen(int seat, Card? shownTrump) =>
            Of(DurakEventType.FirstAttackerChosen, seat, shownTrump.HasValue ? new[] { shownTrump.Value } : null);

        public static DurakEvent BoutStarted(int attacker, int defender) =>
            new DurakEvent(DurakEventType.BoutStarted, attacker, defender, 0, null, false);

        public static DurakEvent Attacked(int seat, IReadOnlyList<Card> cards) => Of(DurakEventType.Attacked, seat, cards);

        public static DurakEvent Defended(int seat, int pair, Card card) =>
            new DurakEvent(DurakEventType.Defended, seat, -1, pair, new[] { card }, false);

        public static DurakEvent Transferred(int seat, int nextDefender, IReadOnlyList<Card> cards) =>
            new DurakEvent(DurakEventType.Transferred, seat, nextDefender, 0, cards, false);

        public static DurakEvent TakeDeclared(int seat) => Of(DurakEventType.TakeDeclared, seat, null);

        public static DurakEvent ThrownIn(int seat, IReadOnlyList<Card> cards) => Of(DurakEventType.ThrownIn, seat, cards);

        public static DurakEvent Passed(int seat) => Of(DurakEventType.Passed, seat, null);

        public static DurakEvent BeatOff(IReadOnlyList<Card> cards) => Of(DurakEventType.BeatOff, -1, cards);

        public static DurakEvent PickedUp(int seat, IReadOnlyList<Card> cards) => Of(DurakEventType.PickedUp, seat, cards);

        public static DurakEvent PlayerOut(int seat, int place) =>
            new DurakEvent(DurakEventType.PlayerOut, seat, -1, place, null, false);

        /// <summary>Проигравший в Seat; −1 при ничьей.</summary>
        public static DurakEvent GameEnded(int loser) => Of(DurakEventType.GameEnded, loser, null);

        private static DurakEvent Of(DurakEventType type, int seat, IReadOnlyList<Card> cards) =>
            new DurakEvent(type, seat, -1, 0, cards, false);

        private static Card[] Copy(IReadOnlyList<Card> cards)
        {
            if (cards == null || cards.Count == 0)
                return Array.Empty<Card>();

            var copy = new Card[cards.Count];
            for (var index = 0; index < copy.Length; index++)
                copy[index] = cards[index];
            return copy;
        }
    }
}
