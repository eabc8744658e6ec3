/*
 * Tests of the Blackjack core (008) and its bots (007): rounds from a shoe played by basic-strategy
 * bots settle every hand and move the money they report; stacked deals force each payout case and
 * the client state built from the round's events matches the round; illegal turns are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blackjack.Bots;
using Blackjack.Core.Betting;
using Blackjack.Core.Cards;
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using Blackjack.Core.Rules;
using Platform.Cards;
using Xunit;

namespace Club.Tests
{
    /// <summary>
    /// Every round here either stacks its cards or seeds its shoe, so each asserted number follows
    /// from the listed ranks or the seed.
    /// </summary>
    public class BlackjackCoreTests
    {
        /// <summary>
        /// This is the starting bankroll of every bot seat. The theory checks Start + net, so each
        /// listed net is the seat's whole gain or loss for the round.
        /// </summary>
        private const int Start = 1000;

        /// <summary>
        /// Deals the listed ranks in order, all spades, with ids counting up from 0. Once the queue
        /// is empty, Dequeue throws InvalidOperationException, so a row that needs more cards than
        /// it lists fails instead of dealing extra ones.
        /// </summary>
        private sealed class StackedCards : ICardSource
        {
            private readonly Queue<Card> _cards = new Queue<Card>();

            public StackedCards(int[] ranks)
            {
                foreach (int rank in ranks)
                    _cards.Enqueue(new Card((Rank)rank, Suit.Spades, new CardId(_cards.Count)));
            }

            /// <summary>
            /// It reports that no shuffle is needed and Shuffle does nothing, so the stacked order
            /// is kept.
            /// </summary>
            public bool NeedsShuffle => false;
            public Card Draw() => _cards.Dequeue();
            public void Shuffle() { }
        }

        /// <summary>
        /// Seats are indexed 0..count-1, each with Start in its bankroll and a basic-strategy bot.
        /// As the short-seat case below shows, the constructor argument is the bot's flat bet, 10
        /// here.
        /// </summary>
        private static Seat[] BotSeats(int count) =>
            Enumerable.Range(0, count)
                .Select(i => new Seat(i, new Bankroll(Start)) { Provider = new BasicStrategyProvider(10) })
                .ToArray();

        [Fact]
        public void BotRoundsFromShoeSettleEveryHandAndMoveTheMoney()
        {
            var rules = new RulesConfig();
            // Seed 7 fixes the shoe's order, and the same shoe serves all 60 rounds, so later
            // rounds play from whatever the earlier ones left.
            var machine = new RoundStateMachine(rules, new Shoe(rules.DeckCount, rules.Penetration, new SeededRandom(7)));
            Seat[] seats = BotSeats(3);

            for (int round = 0; round < 60; round++)
            {
                // The snapshot is taken before PlayRound because the stake leaves the bankroll
                // during the round.
                int[] before = seats.Select(s => s.Bankroll.Amount).ToArray();
                IReadOnlyList<RoundEvent> events = machine.PlayRound(seats);

                Assert.Equal(RoundEventType.RoundEnded, events[events.Count - 1].Type);
                foreach (Seat seat in seats)
                {
                    var settled = events.Where(e => e.Type == RoundEventType.HandSettled && e.SeatIndex == seat.Index).ToList();
                    // A seat's settlement events must carry hand indices exactly 0..Hands.Count-1
                    // in order, so a missed, repeated or reordered settlement of a split hand
                    // fails here.
                    Assert.Equal(Enumerable.Range(0, seat.Hands.Count), settled.Select(e => e.HandIndex));
                    Assert.DoesNotContain(settled, e => e.Outcome == HandOutcome.Undecided);
                    int wagered = seat.Hands.Sum(h => h.Bet.Amount);
                    // Money balance: after = before − every hand's stake + every settled amount,
                    // so a settled amount is the whole return, stake included. For example, 1000
                    // before and a won 10 bet returning 20 gives 1000 − 10 + 20 = 1010.
                    Assert.Equal(before[seat.Index] - wagered + settled.Sum(e => e.Amount), seat.Bankroll.Amount);
                }
            }

            // A bot whose seat cannot cover its flat bet sits the round out.
            var shortSeat = new Seat(0, new Bankroll(60)) { Provider = new BasicStrategyProvider(100) };
            // A bankroll of 60 cannot cover a flat bet of 100, yet the round still ends with
            // RoundEnded and no money moves.
            Assert.Equal(RoundEventType.RoundEnded, machine.PlayRound(new[] { shortSeat }).Last().Type);
            Assert.Equal(60, shortSeat.Bankroll.Amount);
        }

        // Deal order: seat, dealer up card, seat, dealer hole card, then draws in play order.
        [Theory]
        [InlineData(new[] { 10, 10, 9, 7 }, 10, "Win")]
        [InlineData(new[] { 10, 10, 8, 8 }, 0, "Push")]
        [InlineData(new[] { 1, 10, 13, 9 }, 15, "Blackjack")]
        [InlineData(new[] { 10, 10, 6, 7 }, -5, "Surrendered")]
        // 6+5 doubles against 6 and draws 10; dealer 16 draws 10 and busts.
        [InlineData(new[] { 6, 6, 5, 10, 10, 10 }, 20, "Win")]
        // 8+8 against 10 splits, hand 0 gets 8 and splits again before hand 8+9: 18, 18, 17; dealer busts.
        [InlineData(new[] { 8, 10, 8, 6, 8, 9, 10, 10, 10 }, 30, "Win,Win,Win")]
        public void StackedDealsPayByTheRulesAndClientStateAgrees(int[] ranks, int net, string outcomes)
        {
            var machine = new RoundStateMachine(new RulesConfig(), new StackedCards(ranks));
            Seat seat = BotSeats(1)[0];
            var client = new ClientTableState();

            // The client is fed the events one by one, and the machine's own state is the
            // reference it must match.
            foreach (RoundEvent e in machine.PlayRound(new[] { seat }))
            {
                if (e.Type == RoundEventType.HoleCardRevealed)
                    Assert.Equal(1, client.HiddenDealerCards);
                client.Apply(e);
            }

            // Bets are the bot's flat 10. So the Blackjack row's 15 is a 3:2 payout, Surrendered's
            // −5 is half the stake lost, and the split row's 30 is three won hands of 10.
            Assert.Equal(Start + net, seat.Bankroll.Amount);
            Assert.Equal(machine.DealerCards, client.DealerCards);
            Assert.Equal(0, client.HiddenDealerCards);
            Assert.False(client.IsRoundRunning);
            Assert.Equal(seat.Hands.Count, client.GetHandCount(0));
            for (int h = 0; h < seat.Hands.Count; h++)
                Assert.Equal(seat.Hands[h].Cards, client.GetHandCards(0, h));
            // Outcomes are read back in hand order and joined with commas, e.g. "Win,Win,Win" for
            // the three split hands.
            Assert.Equal(outcomes, string.Join(",", Enumerable.Range(0, client.GetHandCount(0)).Select(h => client.GetOutcome(0, h))));
        }

        [Fact]
        public void ValidatorRefusesIllegalTurns()
        {
            var rules = new RulesConfig();
            // King and queen are a ten-valued pair that the default rules let split; SameRank then
            // requires equal ranks.
            Seat seat = SeatWithHand(Start, Rank.King, Rank.Queen);
            Assert.True(ActionValidator.IsAllowed(PlayerAction.Split, seat, 0, rules));
            rules.SplitTensRule = SplitTensRule.SameRank;
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Split, seat, 0, rules));
            // An action value outside the enum is refused.
            Assert.False(ActionValidator.IsAllowed((PlayerAction)99, seat, 0, rules));

            seat = SeatWithHand(Start, Rank.Five, Rank.Three);
            // 5 + 3 = 8: the default rules allow a double on it and NineToEleven does not.
            // Surrender is still allowed on these two cards.
            Assert.True(ActionValidator.IsAllowed(PlayerAction.Double, seat, 0, rules));
            rules.DoubleRule = DoubleRule.NineToEleven;
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Double, seat, 0, rules));
            Assert.True(ActionValidator.IsAllowed(PlayerAction.Surrender, seat, 0, rules));
            rules.Surrender = SurrenderRule.None;
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Surrender, seat, 0, rules));

            // With fresh default rules, a third card (total 10) removes the double and surrender
            // that the two cards allowed. A finished hand then refuses even Stand.
            rules = new RulesConfig();
            seat.GetHand(0).AddCard(new Card(Rank.Two, Suit.Clubs, new CardId(9)));
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Double, seat, 0, rules));
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Surrender, seat, 0, rules));
            seat.GetHand(0).MarkFinished();
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Stand, seat, 0, rules));

            // The whole bankroll is on the table: no money to double or split.
            seat = SeatWithHand(10, Rank.Eight, Rank.Eight);
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Double, seat, 0, rules));
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Split, seat, 0, rules));

            // After a split neither hand may surrender.
            seat = SeatWithHand(Start, Rank.Eight, Rank.Eight);
            // After the split, hand 0 holds its 8 and the dealt 8. Surrender is refused although
            // the hand has two cards.
            seat.SplitHand(0);
            seat.GetHand(0).AddCard(new Card(Rank.Eight, Suit.Clubs, new CardId(9)));
            Assert.False(ActionValidator.IsAllowed(PlayerAction.Surrender, seat, 0, rules));
        }

        /// <summary>
        /// Builds seat 0 with no provider, a 10 bet and two hearts with ids 0 and 1. The bankroll
        /// must cover the 10.
        /// </summary>
        private static Seat SeatWithHand(int bankroll, Rank first, Rank second)
        {
            var seat = new Seat(0, new Bankroll(bankroll));
            seat.PlaceInitialBet(new Bet(10));
            seat.GetHand(0).AddCard(new Card(first, Suit.Hearts, new CardId(0)));
            seat.GetHand(0).AddCard(new Card(second, Suit.Hearts, new CardId(1)));
            return seat;
        }
    }
}
