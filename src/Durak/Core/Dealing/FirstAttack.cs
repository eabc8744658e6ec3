/*
 * Chooses the opening attacker from the dealt hands: the holder of the weakest trump by
 * CardStrength, or a random seat holding cards when there is no trump suit or no hand holds a
 * trump. The result carries the trump card that decided it, which DurakGame logs with the choice.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Cards;
using Platform.Cards;

namespace Durak.Core.Dealing;

/// <summary>
/// Кто ходит первым: у кого младший козырь на руке; если козыря нет ни у кого или партия
/// без козыря — случайный игрок с картами.
/// </summary>
public readonly struct FirstAttack
{
    public FirstAttack(int seat, Card? shownTrump)
    {
        Seat = seat;
        ShownTrump = shownTrump;
    }

    public int Seat { get; }

    /// <summary>Показанный у Seat младший козырь; null при жребии.</summary>
    public Card? ShownTrump { get; }

    /// <param name="hands">Руки по местам; за столом без карт — пустой список.</param>
    /// <param name="trump">Козырная масть; null при безкозырном вскрытии.</param>
    public static FirstAttack Choose(IReadOnlyList<IReadOnlyList<Card>> hands, Suit? trump, IRandomSource random)
    {
        if (trump is { } suit && TryFindLowestTrump(hands, suit, out var seat, out var card))
            return new FirstAttack(seat, card);

        return new FirstAttack(DrawByLot(hands, random), null);
    }

    private static int DrawByLot(IReadOnlyList<IReadOnlyList<Card>> hands, IRandomSource random)
    {
        // Seats with empty hands, such as seats not dealt in, are never drawn.
        var candidates = new List<int>(hands.Count);
        for (var seat = 0; seat < hands.Count; seat++)
        {
            if (hands[seat].Count > 0)
                candidates.Add(seat);
        }

        return candidates[random.Next(candidates.Count)];
    }

    private static bool TryFindLowestTrump(IReadOnlyList<IReadOnlyList<Card>> hands, Suit trump, out int seat, out Card card)
    {
        seat = -1;
        card = default;

        for (var candidate = 0; candidate < hands.Count; candidate++)
        {
            foreach (var held in hands[candidate])
            {
                if (held.Suit != trump)
                    continue;

                // The strict comparison keeps the earlier seat when strengths are equal, and the
                // first trump found is taken while none is held yet.
                if (seat < 0 || CardStrength.Of(held.Rank) < CardStrength.Of(card.Rank))
                {
                    seat = candidate;
                    card = held;
                }
            }
        }

        // False when no hand holds the trump suit, which sends Choose to the lot.
        return seat >= 0;
    }
}
