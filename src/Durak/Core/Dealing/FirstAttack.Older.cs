using System.Collections.Generic;
using Durak.Core.Cards;
using Platform.Cards;

namespace Durak.Core.Dealing;

/// <summary>
/// Первый атакующий: у кого младший козырь, иначе жребий среди игроков.
/// </summary>
public readonly struct FirstAttack
{
    /// <summary>Создает результат выбора первого атакующего.</summary>
    public FirstAttack(int seat, Card? shownTrump)
    {
        this.Seat = seat;
        this.ShownTrump = shownTrump;
    }

    /// <summary>Место первого атакующего.</summary>
    public int Seat { get; }

    /// <summary>Козырь, показанный для первого хода.</summary>
    public Card? ShownTrump { get; }

    /// <summary>
    /// Находит первого атакующего. Если есть козырь, ходит тот, у кого
    /// младший козырь. Иначе первого выбирает жребий.
    /// </summary>
    public static FirstAttack Choose(
        IReadOnlyList<IReadOnlyList<Card>> hands, Suit? trump, IRandomSource random)
    {
        // A trump-card holder wins over the lot; the card shown to pick the attacker is published
        // in the event.
        if (trump != null && TryFindLowestTrump(hands, trump.Value, out int seat, out Card card))
            return new FirstAttack(seat, card);

        return new FirstAttack(DrawByLot(hands, random), null);
    }

    /// <summary>Жребий между местами, у которых есть карты.</summary>
    private static int DrawByLot(IReadOnlyList<IReadOnlyList<Card>> hands, IRandomSource random)
    {
        var seats = new List<int>(hands.Count);
        for (int seat = 0; seat < hands.Count; seat++)
        {
            // Empty hands belong to empty seats, which must not win the lot.
            if (hands[seat].Count > 0)
                seats.Add(seat);
        }

        return seats[random.Next(seats.Count)];
    }

    /// <summary>
    /// Ищет младший козырь среди всех рук.
    /// </summary>
    private static bool TryFindLowestTrump(
        IReadOnlyList<IReadOnlyList<Card>> hands, Suit trump, out int seat, out Card card)
    {
        seat = -1;
        card = default;
        for (int player = 0; player < hands.Count; player++)
        {
            foreach (Card candidate in hands[player])
            {
                if (candidate.Suit != trump)
                    continue;

                // A strictly lower rank is needed to replace the current pick, so it takes effect
                // only within one suit; on a tie the earlier seat keeps the turn.
                if (seat < 0 || CardStrength.Of(candidate.Rank) < CardStrength.Of(card.Rank))
                {
                    seat = player;
                    card = candidate;
                }
            }
        }

        return seat >= 0;
    }
}
