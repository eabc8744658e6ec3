/*
 * Единственная проверка, можно ли сейчас сделать ход данной рукой: её читают движок раунда,
 * TurnContext провайдеров и сетевой стол, собирающий маску кнопок.
 */
using Blackjack.Core.Hands;
using Blackjack.Core.Rules;

namespace Blackjack.Core.Round
{
    public static class ActionValidator
    {
        public static bool IsAllowed(PlayerAction action, Seat seat, int handIndex, RulesConfig rules)
        {
            Hand hand = seat.GetHand(handIndex);
            if (hand.IsFinished)
                return false;

            switch (action)
            {
                case PlayerAction.Hit:
                case PlayerAction.Stand:
                    return true;
                case PlayerAction.Double:
                    return hand.Cards.Count == 2 && IsDoubleTotal(hand.Total, rules.DoubleRule)
                        && seat.Bankroll.CanAfford(hand.Bet.Amount);
                case PlayerAction.Split:
                    return hand.Cards.Count == 2 && IsPair(hand, rules.SplitTensRule)
                        && seat.Bankroll.CanAfford(hand.Bet.Amount);
                case PlayerAction.Surrender:
                    // Только первой рукой из двух карт: после сплита сдаться нельзя.
                    return rules.Surrender != SurrenderRule.None
                        && hand.Cards.Count == 2 && seat.Hands.Count == 1;
                default:
                    return false;
            }
        }

        private static bool IsDoubleTotal(int total, DoubleRule rule)
        {
            switch (rule)
            {
                case DoubleRule.NineToEleven:
                    return total >= 9 && total <= 11;
                case DoubleRule.TenToEleven:
                    return total >= 10 && total <= 11;
                default:
                    return true;
            }
        }

        private static bool IsPair(Hand hand, SplitTensRule rule)
        {
            if (rule == SplitTensRule.SameRank)
                return hand.Cards[0].Rank == hand.Cards[1].Rank;
            return HandValue.GetCardValue(hand.Cards[0].Rank) == HandValue.GetCardValue(hand.Cards[1].Rank);
        }
    }
}
