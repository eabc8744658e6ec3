using Platform.Cards;

namespace Durak.Core.Cards;

/// <summary>
/// Сравнение карт дурака: туз старше короля.
/// </summary>
public static class CardStrength
{
    /// <summary>Числовой вес ранга для дурака.</summary>
    public static int Of(Rank rank) => rank == Rank.Ace ? 14 : (int)rank;

    /// <summary>
    /// Карта защиты отбивает атаку, если она старше той же масти
    /// или если она козырная, а атака другой масти.
    /// </summary>
    public static bool Beats(Card defense, Card attack, Suit? trump)
    {
        // Same suit: only a higher rank beats the card, even when both are trumps.
        if (defense.Suit == attack.Suit)
            return Of(defense.Rank) > Of(attack.Rank);

        // A different suit beats only as a trump; with no trump, an off-suit card never beats.
        return trump.HasValue && defense.Suit == trump.Value;
    }
}
