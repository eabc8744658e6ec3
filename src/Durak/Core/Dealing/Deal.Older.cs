using System;
using System.Collections.Generic;
using Durak.Core.Rules;
using Durak.Core.Cards;
using Platform.Cards;

namespace Durak.Core.Dealing;

/// <summary>
/// Козырь по нижней карте и раздача по шесть карт.
/// </summary>
public static class Deal
{
    /// <summary>Козырь партии до раздачи.</summary>
    public static Suit? TrumpOf(DurakRules rules, DurakDeck deck)
    {
        // Without a bottom-card trump the game has no trump, and first attack falls to lot.
        if (rules.Trump != TrumpMode.BottomCard)
            return null;

        return deck.Bottom.Suit;
    }

    /// <summary>Раздает карты по одной по кругу, шесть кругов.</summary>
    public static List<Card>[] Hands(DurakDeck deck, int playerCount)
    {
        // Needs six cards for every player, for example 24 for four players; the deck is checked
        // before any card is drawn.
        if (deck.RemainingCount < playerCount * 6)
            throw new InvalidOperationException(
                $"В колоде {deck.RemainingCount} карт, на раздачу {playerCount} игрокам нужно " +
                $"{playerCount * 6}.");

        var hands = new List<Card>[playerCount];
        for (int player = 0; player < playerCount; player++)
            hands[player] = new List<Card>(6);

        // One card per player per round, so each player gets every playerCount-th card.
        for (int round = 0; round < 6; round++)
        {
            for (int player = 0; player < playerCount; player++)
                hands[player].Add(deck.Draw());
        }

        return hands;
    }
}
