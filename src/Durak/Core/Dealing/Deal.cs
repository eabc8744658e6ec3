/*
 * Sets the trump from the deck and deals the opening hands, the two steps DurakGame.Start takes in
 * that order.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Cards;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Dealing;

/// <summary>Раздача: козырь партии и шесть карт каждому.</summary>
public static class Deal
{
    /// <summary>
    /// Must equal DurakGame's hand size, since DurakGame reads this many cards from each dealt
    /// hand.
    /// </summary>
    private const int HandSize = 6;

    /// <summary>
    /// Козырная масть при вскрытии по дну колоды; null при безкозырном вскрытии.
    /// </summary>
    public static Suit? TrumpOf(DurakRules rules, DurakDeck deck)
    {
        // Any mode other than the bottom card gives no trump.
        return rules.Trump == TrumpMode.Single ? deck.Bottom.Suit : null;
    }

    /// <returns>Руки игроков в порядке раздачи.</returns>
    public static List<Card>[] Hands(DurakDeck deck, int playerCount)
    {
        // Checked up front so that no card is drawn when the deck is too small.
        if (deck.RemainingCount < playerCount * HandSize)
            throw new InvalidOperationException($"В колоде {deck.RemainingCount} карт, на раздачу {playerCount} игрокам нужно {playerCount * HandSize}.");

        var hands = new List<Card>[playerCount];
        for (var player = 0; player < playerCount; player++)
            hands[player] = new List<Card>(HandSize);

        // Deals one card per player per round. Example with two players: draws 1, 3, 5… go to
        // player 0, and draws 2, 4, 6… go to player 1.
        for (var round = 0; round < HandSize; round++)
        {
            for (var player = 0; player < playerCount; player++)
                hands[player].Add(deck.Draw());
        }

        return hands;
    }
}
