/*
 * The plain bot: answers every required turn with a legal move and skips optional ones. It
 * attacks with its lowest card, beats the first unbeaten pair with the lowest card that does,
 * else takes, and passes a required throw-in. Every move is tested with DurakTurn.IsAllowed, so it follows the game's rules.
 */
using System;
using Durak.Core.Cards;
using Platform.Cards;

namespace Durak.Core.Game
{
    /// <summary>Бот места: всегда ходит, когда обязан, и никогда — по желанию.</summary>
    public sealed class BotDecider : IDurakDecider
    {
        public bool TryDecide(DurakTurn turn, out DurakDecision decision)
        {
            decision = default;
            if (!turn.IsRequired)
                return false;

            switch (turn.Phase)
            {
                case GamePhase.Attack:
                    return TryLowest(turn, card => DurakDecision.Attack(card), out decision);

                case GamePhase.Defense:
                    var pair = FirstUnbeaten(turn);
                    if (TryLowest(turn, card => DurakDecision.Defend(pair, card), out decision))
                        return true;
                    decision = DurakDecision.Take();
                    return true;

                default:
                    decision = DurakDecision.Pass();
                    return true;
            }
        }

        private static int FirstUnbeaten(DurakTurn turn)
        {
            var pairs = turn.Pairs;
            for (var index = 0; index < pairs.Count; index++)
            {
                if (!pairs[index].IsBeaten)
                    return index;
            }

            return -1;
        }

        /// <summary>
        /// The allowed move with the weakest card: non-trumps by strength, then trumps.
        /// </summary>
        private static bool TryLowest(DurakTurn turn, Func<Card, DurakDecision> move, out DurakDecision decision)
        {
            decision = default;
            var best = int.MaxValue;
            foreach (var card in turn.Hand)
            {
                var weight = CardStrength.Of(card.Rank) + (card.Suit == turn.Trump ? 100 : 0);
                var candidate = move(card);
                if (weight < best && turn.IsAllowed(candidate))
                {
                    best = weight;
                    decision = candidate;
                }
            }

            return best != int.MaxValue;
        }
    }
}
