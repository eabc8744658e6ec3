using System;
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;
using Platform.Cards;

namespace Blackjack.Bots
{
    /// <summary>
    /// The chart a basic strategy player follows. These are moves, not actions -
    /// a hand cannot always act the way the chart says it should, so the caller
    /// resolves each one against the moves the engine actually allows.
    /// </summary>
    public enum StrategyMove
    {
        Hit,
        Stand,

        /// <summary>Double if allowed, otherwise hit.</summary>
        DoubleElseHit,

        /// <summary>Double if allowed, otherwise stand.</summary>
        DoubleElseStand,

        /// <summary>Split the pair. Falls back to playing the total if not allowed.</summary>
        Split,

        /// <summary>Surrender if allowed, otherwise hit.</summary>
        SurrenderElseHit
    }

    /// <summary>
    /// Total dependent basic strategy: decides from the player's hand value and
    /// the dealer's up-card, ignoring position around the table.
    ///
    /// Missing hands or rules it is handed are errors rather than guesses.
    /// </summary>
    public static class BasicStrategy
    {
        private const int AceValue = 11;

        public static StrategyMove Decide(Hand hand, Card dealerUpCard, RulesConfig rules)
        {
            RequireArguments(hand, rules);

            // Pairs are detected by card value, so any two ten-valued cards count as a pair of
            // tens and an ace counts as 11.
            if (IsPair(hand)) return DecidePair(HandValue.GetCardValue(hand.Cards[0].Rank), DealerValue(dealerUpCard));
            return DecideWithoutSplit(hand, dealerUpCard, rules);
        }

        public static StrategyMove DecideWithoutSplit(Hand hand, Card dealerUpCard, RulesConfig rules)
        {
            RequireArguments(hand, rules);
            int dealer = DealerValue(dealerUpCard);

            // Surrender is checked before the hard chart because it replaces the hit the chart
            // would give hard 15 or 16.
            if (ShouldSurrender(hand, dealer, rules)) return StrategyMove.SurrenderElseHit;
            // A soft hand is charted by its total with the ace as 11, so soft 18 is ace and seven.
            if (!hand.IsSoft) return DecideHard(hand.Total, dealer);
            return DecideSoft(hand.Total, dealer);
        }

        private static int DealerValue(Card dealerUpCard)
        {
            return HandValue.GetCardValue(dealerUpCard.Rank);
        }

        private static void RequireArguments(Hand hand, RulesConfig rules)
        {
            if (hand == null) throw new ArgumentNullException("hand");
            if (rules == null) throw new ArgumentNullException("rules");
        }

        private static bool IsPair(Hand hand)
        {
            return hand.Cards.Count == 2
                && HandValue.GetCardValue(hand.Cards[0].Rank) == HandValue.GetCardValue(hand.Cards[1].Rank);
        }

        private static StrategyMove DecidePair(int card, int dealer)
        {
            switch (card)
            {
                case AceValue:
                case 8:
                    return StrategyMove.Split;
                case 10:
                    return StrategyMove.Stand;
                case 9:
                    // Nines stand against 7 because a 7 likely makes dealer 17, which 18 already
                    // beats.
                    return dealer == 7 || dealer >= 10 ? StrategyMove.Stand : StrategyMove.Split;
                case 7:
                case 3:
                case 2:
                    return dealer <= 7 ? StrategyMove.Split : StrategyMove.Hit;
                case 6:
                    return dealer <= 6 ? StrategyMove.Split : StrategyMove.Hit;
                case 4:
                    return dealer == 5 || dealer == 6 ? StrategyMove.Split : StrategyMove.Hit;
                default:
                    // Only fives reach here once aces, tens and the other listed ranks are taken,
                    // and a pair of fives plays as hard 10 rather than splitting.
                    return DecideHard(10, dealer);
            }
        }

        private static StrategyMove DecideSoft(int total, int dealer)
        {
            // Soft 19 and above always stand, even against a weak dealer.
            if (total >= 19) return StrategyMove.Stand;

            if (total == 18)
            {
                if (dealer >= 3 && dealer <= 6) return StrategyMove.DoubleElseStand;
                // Soft 18 stands against 2, 7 and 8 but hits against 9, 10 and ace.
                return dealer <= 8 ? StrategyMove.Stand : StrategyMove.Hit;
            }

            if (total == 17) return dealer >= 3 && dealer <= 6 ? StrategyMove.DoubleElseHit : StrategyMove.Hit;
            if (total >= 15) return dealer >= 4 && dealer <= 6 ? StrategyMove.DoubleElseHit : StrategyMove.Hit;

            // Soft 12 to 14
            return dealer == 5 || dealer == 6 ? StrategyMove.DoubleElseHit : StrategyMove.Hit;
        }

        private static StrategyMove DecideHard(int total, int dealer)
        {
            // Totals of 17 and up, including busted ones, always stand.
            if (total >= 17) return StrategyMove.Stand;
            if (total >= 13) return dealer <= 6 ? StrategyMove.Stand : StrategyMove.Hit;
            if (total == 12) return dealer >= 4 && dealer <= 6 ? StrategyMove.Stand : StrategyMove.Hit;
            if (total == 11) return StrategyMove.DoubleElseHit;
            if (total == 10) return dealer <= 9 ? StrategyMove.DoubleElseHit : StrategyMove.Hit;
            if (total == 9) return dealer >= 3 && dealer <= 6 ? StrategyMove.DoubleElseHit : StrategyMove.Hit;
            // Hard 8 or less always hits, since no card can bust it.
            return StrategyMove.Hit;
        }

        /// <summary>
        /// Surrender only applies to a two card hard 16 or 15, and then only when the
        /// chart would otherwise hit it, and never when the rules offer no surrender.
        /// </summary>
        private static bool ShouldSurrender(Hand hand, int dealer, RulesConfig rules)
        {
            if (rules.Surrender == SurrenderRule.None) return false;
            if (hand.Cards.Count != 2 || hand.IsSoft) return false;

            if (hand.Total == 16) return dealer >= 9;
            // Only hard 16 against 9, 10 or ace, and hard 15 against 10, surrender, so 15 against
            // 9 or ace is left to the hard chart.
            return hand.Total == 15 && dealer == 10;
        }
    }
}
