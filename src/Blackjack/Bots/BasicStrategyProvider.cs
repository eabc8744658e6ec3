using System;
using Blackjack.Core.Betting;
using Blackjack.Core.Round;
using Blackjack.Core.Rules;

namespace Blackjack.Bots
{
    /// <summary>
    /// An IActionProvider that follows basic strategy. It flat bets and declines
    /// insurance.
    /// </summary>
    public sealed class BasicStrategyProvider : IActionProvider
    {
        private readonly int _betAmount;

        public BasicStrategyProvider(int betAmount)
        {
            _betAmount = betAmount;
        }

        public BetDecision DecideBet(Seat seat, RulesConfig rules, out Bet bet)
        {
            // Clamps the configured bet into the table limits: with min 10 and max 500, 5 becomes
            // 10 and 800 becomes 500; if MinBet exceeds MaxBet, MaxBet wins.
            int amount = Math.Min(Math.Max(_betAmount, rules.MinBet), rules.MaxBet);
            // A seat that cannot cover that bet (a bot taking over a player's short stack) sits out.
            if (!seat.Bankroll.CanAfford(amount))
            {
                bet = default;
                return BetDecision.SitOut;
            }
            bet = new Bet(amount);
            return BetDecision.Placed;
        }

        public InsuranceDecision DecideInsurance(in TurnContext context)
        {
            return InsuranceDecision.Decline;
        }

        public bool TryGetAction(in TurnContext context, out PlayerAction action)
        {
            StrategyMove move = BasicStrategy.Decide(context.Hand, context.DealerUpCard, context.Rules);
            action = Resolve(move, in context);
            // Always reports an action, since Resolve falls back to Stand when nothing else is
            // allowed.
            return true;
        }

        /// <summary>
        /// Takes the move the chart asked for when the engine allows it, otherwise
        /// whatever the fallback is, and stands as a last resort.
        /// </summary>
        private static PlayerAction Resolve(StrategyMove move, in TurnContext context)
        {
            switch (move)
            {
                case StrategyMove.Stand:
                    return PlayerAction.Stand;

                case StrategyMove.DoubleElseHit:
                    return Prefer(PlayerAction.Double, PlayerAction.Hit, in context);

                case StrategyMove.DoubleElseStand:
                    return Prefer(PlayerAction.Double, PlayerAction.Stand, in context);

                case StrategyMove.SurrenderElseHit:
                    return Prefer(PlayerAction.Surrender, PlayerAction.Hit, in context);

                case StrategyMove.Split:
                    // A refused split is re-decided as an ordinary total instead of by a fixed
                    // fallback, so a pair of eights may hit or surrender.
                    return context.IsAllowed(PlayerAction.Split)
                        ? PlayerAction.Split
                        : Resolve(BasicStrategy.DecideWithoutSplit(context.Hand, context.DealerUpCard, context.Rules), in context);

                default:
                    // Hit and any unlisted move land here, trying hit first and then stand.
                    return Prefer(PlayerAction.Hit, PlayerAction.Stand, in context);
            }
        }

        private static PlayerAction Prefer(PlayerAction wanted, PlayerAction fallback, in TurnContext context)
        {
            if (context.IsAllowed(wanted)) return wanted;
            // Stand is returned without checking IsAllowed, as the last resort when neither choice
            // is allowed.
            return context.IsAllowed(fallback) ? fallback : PlayerAction.Stand;
        }
    }
}
