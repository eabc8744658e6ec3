/*
 * Tests of the Durak core (004): whole games played by the bot at every seat, the seats' client
 * views built from filtered events, and the rules the game rests on (illegal moves, transfer,
 * throw-in ranks, neighbours and limits, the deck a table needs).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Client;
using Durak.Core.Game;
using Durak.Core.Rules;
using Platform.Cards;
using Xunit;

namespace Club.Tests
{
    public class DurakCoreTests
    {
        [Theory]
        [InlineData(DeckSize.Small36, ThrowInMode.Everyone)]
        [InlineData(DeckSize.Small36, ThrowInMode.Neighbors)]
        [InlineData(DeckSize.Full52, ThrowInMode.Everyone)]
        [InlineData(DeckSize.Full52, ThrowInMode.Neighbors)]
        public void BotsPlayEveryGameToItsEndKeepingCardsAndSeatViewsAgree(DeckSize deck, ThrowInMode mode)
        {
            // The enum value serves as the card count. Players therefore run from 2 to count / 6:
            // up to 6 seats for 36 cards and up to 8 for 52, which is six cards for each seat.
            var deckCount = (int)deck;
            for (var players = 2; players <= deckCount / 6; players++)
            {
                for (var seed = 0; seed < 6; seed++)
                {
                    // Six seeds per table size. Seeds 2 and 5 (seed % 3 == 2) play with no trump,
                    // and the other four play with a single trump.
                    var rules = new DurakRules
                    {
                        Deck = deck, ThrowIn = mode, TransferEnabled = true,
                        Trump = seed % 3 == 2 ? TrumpMode.None : TrumpMode.Single,
                    };
                    PlayOut(rules, players, seed);
                }
            }
        }

        /// <summary>
        /// Plays one bot-only game step by step. After each Advance it passes every new event
        /// through the viewer filter into each seat's client state. It then checks that no card is
        /// lost or doubled and that each seat's view agrees with the server game.
        /// </summary>
        private static void PlayOut(DurakRules rules, int players, int seed)
        {
            var deckCount = (int)rules.Deck;
            var game = new DurakGame(rules, new SeededRandom(seed));
            game.Start(Enumerable.Range(0, players).Select(_ => (IDurakDecider)new BotDecider()).ToArray());
            // Each view starts knowing only its own seat, the seat count and the deck size;
            // everything else must come from the filtered events.
            var views = Enumerable.Range(0, players).Select(seat => new DurakClientState(seat, players, deckCount)).ToArray();
            // The test builds its own discard list from BeatOff events, both to place those cards
            // and to check DiscardCount against it.
            var discard = new List<Card>();
            // seen indexes the next event not yet applied, so each event reaches the views exactly
            // once even though game.Events is read on every step.
            var seen = 0;

            for (var step = 0; ; step++)
            {
                // On the first pass this applies the events that Start produced, before any
                // Advance.
                for (; seen < game.Events.Count; seen++)
                {
                    var gameEvent = game.Events[seen];
                    if (gameEvent.Type == DurakEventType.BeatOff)
                        discard.AddRange(gameEvent.Cards);
                    foreach (var view in views)
                    {
                        var shown = DurakEventFilter.ForViewer(gameEvent, view.Viewer);
                        // A CardDrawn event may show its cards only to the seat that drew them;
                        // every other viewer must receive it with an empty card list.
                        Assert.True(shown.Type != DurakEventType.CardDrawn || gameEvent.Seat == view.Viewer || shown.Cards.Count == 0);
                        view.Apply(shown);
                    }
                }

                // Every card is in exactly one place: a hand, the table, the discard or the deck.
                var table = game.IsFinished ? new List<Card>() : game.CurrentBout.CardsOnTable().ToList();
                var placed = Enumerable.Range(0, players).SelectMany(game.HandOf).Concat(table).Concat(discard).ToList();
                // Distinct ids equal to the count means no card sits in two places at once.
                Assert.Equal(placed.Count, placed.Select(card => card.Id).Distinct().Count());
                // Cards placed plus cards left in the deck must add up to the whole deck, for
                // example 36.
                Assert.Equal(deckCount, placed.Count + game.DeckRemaining);
                Assert.Equal(discard.Count, game.DiscardCount);

                foreach (var view in views)
                {
                    Assert.Equal(game.HandOf(view.Viewer), view.Hand);
                    for (var seat = 0; seat < players; seat++)
                        Assert.Equal(game.HandOf(seat).Count, view.HandCount(seat));
                    Assert.Equal(game.DeckRemaining, view.DeckRemaining);
                    Assert.Equal(game.DiscardCount, view.DiscardCount);
                    Assert.Equal(game.IsFinished ? new List<BoutPair>() : game.CurrentBout.Pairs.ToList(), view.Table);
                    Assert.Equal(game.IsFinished, view.IsFinished);
                    Assert.Equal(game.Loser, view.Loser);
                    // The view's out seats must match the seats the game no longer counts as
                    // active.
                    Assert.Equal(players - game.ActiveSeats.Count, view.OutSeats.Count);
                    if (!game.IsFinished)
                    {
                        Assert.Equal(game.CurrentBout.Attacker, view.Attacker);
                        Assert.Equal(game.CurrentBout.Defender, view.Defender);
                    }
                }

                if (game.IsFinished)
                    break;
                // The 5000-step guard turns a game that never ends into a test failure instead of
                // an endless loop.
                Assert.True(step < 5000, "the game does not end");
                // The bots answer every required turn, so each step moves the game on.
                Assert.True(game.Advance(), $"no seat moved in {game.Phase}");
            }

            // A loser keeps cards while everyone else has none; a draw leaves every hand empty.
            Assert.Equal(0, game.DeckRemaining);
            // GameEnded must be the last event. After it, Advance reports that nothing moved.
            Assert.Equal(DurakEventType.GameEnded, game.Events[game.Events.Count - 1].Type);
            for (var seat = 0; seat < players; seat++)
                Assert.Equal(seat == game.Loser, game.HandOf(seat).Count > 0);
            Assert.False(game.Advance());
        }

        [Fact]
        public void IllegalDecisionsAreRefusedAndLeaveTheGameAsItWas()
        {
            var seats = Scripted(2);
            // Every card is listed: twelve dealt and the ace of hearts as the only card left,
            // which lies at the bottom. Seat 0 is awaited first.
            var game = Stacked(new DurakRules(), seats, new[]
            {
                new[] { C(Rank.Six, Suit.Hearts), C(Rank.Seven, Suit.Clubs), C(Rank.Eight, Suit.Clubs), C(Rank.Nine, Suit.Clubs), C(Rank.Ten, Suit.Clubs), C(Rank.Jack, Suit.Clubs) },
                new[] { C(Rank.Seven, Suit.Spades), C(Rank.Eight, Suit.Spades), C(Rank.Nine, Suit.Spades), C(Rank.Ten, Suit.Spades), C(Rank.Jack, Suit.Spades), C(Rank.Queen, Suit.Spades) },
            }, C(Rank.Ace, Suit.Hearts));
            var own = C(Rank.Seven, Suit.Clubs);
            var other = C(Rank.Seven, Suit.Spades);

            Assert.Equal(0, game.AwaitingSeat);
            Assert.False(game.IsLegal(0, DurakDecision.Attack(other)));                          // not in the hand
            Assert.False(game.IsLegal(0, DurakDecision.Attack(own, own)));                       // one card twice
            Assert.False(game.IsLegal(0, DurakDecision.Attack(own, C(Rank.Eight, Suit.Clubs)))); // two ranks
            Assert.False(game.IsLegal(1, DurakDecision.Attack(other)));                          // not the attacker
            // With nothing on the table yet, the attacker may not pass and the defender has
            // nothing to take.
            Assert.False(game.IsLegal(0, DurakDecision.Pass()));
            Assert.False(game.IsLegal(1, DurakDecision.Take()));

            // The scripted seat hands an illegal move to Advance, which throws. The unchanged
            // event count, seat 0's six cards and the Attack phase show that the game kept its
            // state.
            var events = game.Events.Count;
            seats[0].Next = DurakDecision.Attack(other);
            Assert.Throws<InvalidOperationException>(() => game.Advance());
            Assert.Equal(events, game.Events.Count);
            Assert.Equal(6, game.HandOf(0).Count);
            Assert.Equal(GamePhase.Attack, game.Phase);
        }

        [Fact]
        public void TransferPassesTheBoutOnUntilADefenceStarts()
        {
            var seats = Scripted(3);
            var hands = new[]
            {
                new[] { C(Rank.Seven, Suit.Clubs), C(Rank.Nine, Suit.Spades), C(Rank.Ten, Suit.Spades), C(Rank.Jack, Suit.Spades), C(Rank.Queen, Suit.Spades), C(Rank.Six, Suit.Hearts) },
                new[] { C(Rank.Seven, Suit.Spades), C(Rank.Eight, Suit.Clubs), C(Rank.Queen, Suit.Diamonds), C(Rank.King, Suit.Diamonds), C(Rank.Ace, Suit.Diamonds), C(Rank.Eight, Suit.Spades) },
                new[] { C(Rank.Seven, Suit.Hearts), C(Rank.Nine, Suit.Clubs), C(Rank.Nine, Suit.Diamonds), C(Rank.Ten, Suit.Diamonds), C(Rank.Jack, Suit.Diamonds), C(Rank.Queen, Suit.Clubs) },
            };
            // Two cards are left after the deal, with the king of hearts at the bottom.
            var rest = new[] { C(Rank.Ace, Suit.Clubs), C(Rank.King, Suit.Hearts) };
            // The same deal under default rules shows the transfer is refused unless
            // TransferEnabled is set.
            var plain = Scripted(3);
            var noTransfer = Stacked(new DurakRules(), plain, hands, rest);
            Play(noTransfer, plain, 0, DurakDecision.Attack(C(Rank.Seven, Suit.Clubs)));
            Assert.False(noTransfer.IsLegal(1, DurakDecision.Transfer(C(Rank.Seven, Suit.Spades))));

            var game = Stacked(new DurakRules { TransferEnabled = true }, seats, hands, rest);

            // The lowest trump opens; the first bout holds five cards at most.
            Assert.Equal(0, game.AwaitingSeat);
            Assert.Equal(5, game.CurrentBout.Limit);
            Play(game, seats, 0, DurakDecision.Attack(C(Rank.Seven, Suit.Clubs)));

            var options = new DurakSeatOptions();
            game.FillOptions(1, options);
            // The seven of spades matches the attack's rank, so it may only transfer. The eight of
            // clubs beats the seven of clubs, so it may only defend.
            Assert.Equal(CardPlay.Transfer, options.PlaysOf(C(Rank.Seven, Suit.Spades).Id));
            Assert.Equal(CardPlay.Defend, options.PlaysOf(C(Rank.Eight, Suit.Clubs).Id));
            Assert.True(options.CanTake);
            Assert.False(game.IsLegal(1, DurakDecision.Transfer(C(Rank.Eight, Suit.Clubs))));

            Play(game, seats, 1, DurakDecision.Transfer(C(Rank.Seven, Suit.Spades)));
            var transferred = game.Events[game.Events.Count - 1];
            Assert.Equal((DurakEventType.Transferred, 1, 2), (transferred.Type, transferred.Seat, transferred.Target));
            // After the transfer, seat 1 is the attacker and seat 2 must answer both sevens.
            Assert.Equal((1, 2, 2), (game.CurrentBout.Attacker, game.CurrentBout.Defender, game.AwaitingSeat));

            // Once a pair is beaten the bout can no longer be passed on.
            Play(game, seats, 2, DurakDecision.Defend(0, C(Rank.Nine, Suit.Clubs)));
            Assert.False(game.IsLegal(2, DurakDecision.Transfer(C(Rank.Seven, Suit.Hearts))));
            // Pair indexes follow the order of the attack cards: pair 1 is the transferred seven
            // of spades.
            Play(game, seats, 2, DurakDecision.Defend(1, C(Rank.Seven, Suit.Hearts)));

            // Seat 0 holds a nine, so it must answer; its pass ends the bout in a beat-off, the
            // beaten defender attacks next and the limit grows to six.
            Assert.Equal((GamePhase.ThrowIn, 0), (game.Phase, game.AwaitingSeat));
            Play(game, seats, 0, DurakDecision.Pass());
            // The discard holds four cards: the two sevens and the two cards that beat them.
            Assert.Equal(4, game.DiscardCount);
            Assert.Equal((2, 0, 6), (game.CurrentBout.Attacker, game.CurrentBout.Defender, game.CurrentBout.Limit));

            // A transfer must leave the next defender enough cards to answer.
            var bout = new Bout(0, 1, 6, 6, Suit.Hearts, true);
            // Two sevens are on the table, so a transfer makes three attack cards. A next defender
            // holding 2 cards is refused, while one holding 3 is allowed.
            bout.Attack(new[] { C(Rank.Seven, Suit.Clubs), C(Rank.Seven, Suit.Diamonds) });
            Assert.False(bout.CanTransfer(new[] { C(Rank.Seven, Suit.Spades) }, 2));
            Assert.True(bout.CanTransfer(new[] { C(Rank.Seven, Suit.Spades) }, 3));
        }

        [Fact]
        public void ThrowInsFollowTableRanksNeighboursAndTheLimit()
        {
            var seats = Scripted(4);
            // Four hands of six and three cards left over, with the seven of hearts at the bottom.
            // Seat 0 is the only seat holding a heart, the six.
            var game = Stacked(new DurakRules { ThrowIn = ThrowInMode.Neighbors }, seats, new[]
            {
                new[] { C(Rank.Six, Suit.Hearts), C(Rank.Eight, Suit.Clubs), C(Rank.Eight, Suit.Diamonds), C(Rank.Nine, Suit.Clubs), C(Rank.Nine, Suit.Diamonds), C(Rank.Ten, Suit.Clubs) },
                new[] { C(Rank.Ace, Suit.Spades), C(Rank.King, Suit.Spades), C(Rank.Queen, Suit.Spades), C(Rank.Jack, Suit.Spades), C(Rank.Ten, Suit.Spades), C(Rank.Seven, Suit.Spades) },
                new[] { C(Rank.Nine, Suit.Spades), C(Rank.Ten, Suit.Diamonds), C(Rank.Jack, Suit.Clubs), C(Rank.Jack, Suit.Diamonds), C(Rank.Queen, Suit.Clubs), C(Rank.Queen, Suit.Diamonds) },
                new[] { C(Rank.Eight, Suit.Spades), C(Rank.King, Suit.Clubs), C(Rank.King, Suit.Diamonds), C(Rank.Ace, Suit.Clubs), C(Rank.Ace, Suit.Diamonds), C(Rank.Seven, Suit.Clubs) },
            }, C(Rank.Seven, Suit.Diamonds), C(Rank.Six, Suit.Clubs), C(Rank.Seven, Suit.Hearts));

            // Seat 0 attacks seat 1, whose neighbours are seats 0 and 2.
            Play(game, seats, 0, DurakDecision.Attack(C(Rank.Eight, Suit.Clubs)));
            // Only the defender's neighbours throw in: seat 3 holds an eight but sits across.
            Assert.True(game.MayThrowIn(0));
            Assert.False(game.MayThrowIn(3));
            Assert.False(game.IsLegal(3, DurakDecision.ThrowIn(C(Rank.Eight, Suit.Spades))));

            // After a take the neighbour holding the rank must throw in or pass.
            Play(game, seats, 1, DurakDecision.Take());
            Assert.Equal((GamePhase.ThrowIn, 0), (game.Phase, game.AwaitingSeat));
            // Only eights are on the table, so a nine may not be thrown in.
            Assert.False(game.IsLegal(0, DurakDecision.ThrowIn(C(Rank.Nine, Suit.Clubs))));
            Play(game, seats, 0, DurakDecision.ThrowIn(C(Rank.Eight, Suit.Diamonds)));

            // No neighbour holds an eight any more: the defender picks the table up and loses the
            // next attack to the seat after it.
            var pickedUp = game.Events.Last(e => e.Type == DurakEventType.PickedUp);
            // Seat 1 picks up the two eights, which brings its six cards to eight.
            Assert.Equal((1, 2), (pickedUp.Seat, pickedUp.Cards.Count));
            Assert.Equal(8, game.HandOf(1).Count);
            Assert.Equal((2, 3), (game.CurrentBout.Attacker, game.CurrentBout.Defender));

            // Only the first thrower in order who can add a card must answer: seat 2 attacked,
            // so seat 1 waits for its pass before it may pass too.
            var three = Scripted(3);
            // Three seats with the ace of hearts at the bottom. Seat 2 holds the six of hearts and
            // opens against seat 0.
            var ordered = Stacked(new DurakRules(), three, new[]
            {
                new[] { C(Rank.Eight, Suit.Clubs), C(Rank.Nine, Suit.Clubs), C(Rank.Ten, Suit.Clubs), C(Rank.Jack, Suit.Clubs), C(Rank.Queen, Suit.Clubs), C(Rank.King, Suit.Clubs) },
                new[] { C(Rank.Seven, Suit.Diamonds), C(Rank.Eight, Suit.Diamonds), C(Rank.Nine, Suit.Diamonds), C(Rank.Ten, Suit.Diamonds), C(Rank.Jack, Suit.Diamonds), C(Rank.Queen, Suit.Diamonds) },
                new[] { C(Rank.Six, Suit.Hearts), C(Rank.Seven, Suit.Clubs), C(Rank.Seven, Suit.Spades), C(Rank.Eight, Suit.Spades), C(Rank.Nine, Suit.Spades), C(Rank.Ten, Suit.Spades) },
            }, C(Rank.King, Suit.Diamonds), C(Rank.Ace, Suit.Hearts));
            Play(ordered, three, 2, DurakDecision.Attack(C(Rank.Seven, Suit.Clubs)));
            Play(ordered, three, 0, DurakDecision.Take());
            // Seat 2 still holds the seven of spades, so it is awaited first, even though seat 1
            // holds the seven of diamonds.
            Assert.Equal((GamePhase.ThrowIn, 2), (ordered.Phase, ordered.AwaitingSeat));
            Assert.True(ordered.MayThrowIn(1));
            Assert.False(ordered.IsRequired(1));
            Assert.False(ordered.IsLegal(1, DurakDecision.Pass()));
            Play(ordered, three, 2, DurakDecision.Pass());
            Assert.True(ordered.IsLegal(1, DurakDecision.Pass()));

            // The table never holds more attack cards than the defender held.
            var bout = new Bout(0, 1, 2, 6, Suit.Hearts, false);
            bout.Attack(new[] { C(Rank.Eight, Suit.Clubs) });
            bout.ThrowIn(new[] { C(Rank.Eight, Suit.Diamonds) });
            Assert.False(bout.CanThrowIn(new[] { C(Rank.Eight, Suit.Spades) }));
        }

        [Fact]
        public void RulesRefuseTablesTheDeckCannotDeal()
        {
            // The default rules refuse 1 and 7 seats. A 52-card deck accepts 8 seats and refuses
            // 9.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DurakRules().Validate(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DurakRules().Validate(7));
            new DurakRules { Deck = DeckSize.Full52 }.Validate(8);
            Assert.Throws<ArgumentOutOfRangeException>(() => new DurakRules { Deck = DeckSize.Full52 }.Validate(9));
        }

        /// <summary>A seat whose next answer the test sets.</summary>
        private sealed class ScriptedSeat : IDurakDecider
        {
            public DurakDecision? Next;

            /// <summary>
            /// Hands back the set decision once and then clears it, so a later call reports no
            /// decision until the test sets another.
            /// </summary>
            public bool TryDecide(DurakTurn turn, out DurakDecision decision)
            {
                decision = Next ?? default;
                var has = Next.HasValue;
                Next = null;
                return has;
            }
        }

        private static ScriptedSeat[] Scripted(int count) =>
            Enumerable.Range(0, count).Select(_ => new ScriptedSeat()).ToArray();

        private static void Play(DurakGame game, ScriptedSeat[] seats, int seat, DurakDecision decision)
        {
            seats[seat].Next = decision;
            Assert.True(game.Advance());
            // Next being back to null proves that the game actually asked this seat.
            Assert.Null(seats[seat].Next);
        }

        /// <summary>Deals the hands card by card as Deal does, then leaves the rest; its last card is the bottom.</summary>
        private static DurakGame Stacked(DurakRules rules, ScriptedSeat[] seats, Card[][] hands, params Card[] rest)
        {
            // Builds the deck order round by round, taking card i from each hand in seat order.
            // Dealing card by card in seat order then gives each seat exactly its listed hand.
            var order = new List<Card>();
            for (var round = 0; round < 6; round++)
                order.AddRange(hands.Select(hand => hand[round]));
            order.AddRange(rest);

            var game = new DurakGame(rules, new SeededRandom(1));
            game.Start(seats, new DurakDeck(order));
            return game;
        }

        /// <summary>
        /// The id is suit × 16 + rank, so the same rank and suit always give the same id. That lets
        /// cards built here match the game's cards by Id.
        /// </summary>
        private static Card C(Rank rank, Suit suit) => new Card(rank, suit, new CardId((int)suit * 16 + (int)rank));
    }
}
