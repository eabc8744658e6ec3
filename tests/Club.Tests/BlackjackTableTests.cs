/*
 * Tests of the Blackjack table as the start joins it: a room made with the lobby's clicks, the
 * table's HUD (seats, betting, insurance, turns, settlement), its 3D view (layout, cards, labels,
 * chips, gestures, the seat camera) and the stand-alone scene; then the rules those rest on: the
 * presentation queue, the player's answers on the server, the room check and the chip stacks.
 * Deals are stacked: the round's machine is given a card source that deals the listed ranks
 * (then tens), in deal order: each playing seat, the dealer's up card, each seat, the hole card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blackjack.Core.Betting;
using Blackjack.Core.Cards;
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using Blackjack.Core.Rules;
using Blackjack.Net.Round;
using Blackjack.View.Chips;
using Blackjack.View.Table;
using ClubPlayer;
using FishNet;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Net;
using Platform.View.Cards;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    /// <summary>
    /// Start and Do come from WorldTest, and the text Do returns is searched as the screen. HUD
    /// buttons are numbered per screen, so the same number can name another button once the screen
    /// changes.
    /// </summary>
    public sealed class BlackjackTableTests : WorldTest
    {
        /// <summary>
        /// Unlike the core tests' source, this one deals a ten once the list runs out. A stack
        /// therefore lists only the cards that matter, and the rest of the round, dealer draws
        /// included, gets tens. Ids count up per draw.
        /// </summary>
        private sealed class StackedCards : ICardSource
        {
            private readonly Queue<int> _ranks;
            private int _drawn;

            public StackedCards(int[] ranks) { _ranks = new Queue<int>(ranks); }

            public bool NeedsShuffle => false;
            public Card Draw() => new Card((Rank)(_ranks.Count > 0 ? _ranks.Dequeue() : 10), Suit.Spades, new CardId(_drawn++));
            public void Shuffle() { }
        }

        /// <summary>
        /// The local player's nickname, which the HUD prints on the player's seat line and the view
        /// shows on the seat's score label.
        /// </summary>
        private static string Nickname => InstanceFinder.NetworkManager.GetComponent<LocalPlayer>().Identity.Nickname;

        /// <summary>
        /// The lobby root object in the NetworkManager's scene; First throws if no root is named
        /// Lobby.
        /// </summary>
        private static RoomRegistry Registry =>
            InstanceFinder.NetworkManager.gameObject.scene.GetRootGameObjects().First(root => root.name == "Lobby").GetComponent<RoomRegistry>();

        /// <summary>
        /// The room's scene is named after the current room, and Single demands that it have
        /// exactly one root object, the table.
        /// </summary>
        private static GameObject RoomTable() =>
            SceneManager.GetSceneByName("Room " + Registry.CurrentRoom).GetRootGameObjects().Single();

        /// <summary>Opens a Blackjack room from the lobby with these seats and bots.</summary>
        private GameObject OpenRoom(int seats, int bots)
        {
            // HUD controls 5 and 6 are set to the seat and bot counts before the room is created.
            Start();
            Do("set 5 " + seats);
            Do("set 6 " + bots);
            Do("click Создать комнату");
            return RoomTable();
        }

        /// <summary>
        /// Swaps the table's round machine for one with default rules that deals these ranks. Each
        /// test calls it before clicking to start the round it stacks.
        /// </summary>
        private static void Stack(GameObject table, params int[] ranks) =>
            table.GetComponent<TableRound>().Set("_machine", new RoundStateMachine(new RulesConfig(), new StackedCards(ranks)));

        /// <summary>Runs frames until the screen shows the text.</summary>
        private static string WaitFor(string text, float seconds = 40f)
        {
            // Steps the program 0.1 s at a time until the text shows or the time runs out, which
            // is up to about 400 steps for the default 40 s. The final Contains fails the test
            // with the screen if the text never appears.
            for (float waited = 0f; waited < seconds && !Player.Screen.Contains(text); waited += 0.1f)
                Program.Run(0.1f);
            Assert.Contains(text, Player.Screen);
            return Player.Screen;
        }

        [Fact]
        public void InARoomTheHudSeatsYouAmongBotsAndStartsARound()
        {
            // Without OpenRoom, the lobby's defaults make the room: seat 0 holds a bot and seat 2
            // is free.
            Start();
            string screen = Do("click Создать комнату");
            Assert.Contains("0: бот - [5 сесть]", screen);
            Assert.Contains("2: свободно - [7 сесть]", screen);
            Assert.Contains("[10 НАЧАТЬ РАЗДАЧУ]", screen);

            // Button 7 seats the player at seat 2. After standing up, button 5 is the sit button
            // of the bot's seat 0, and clicking it puts the player there.
            Assert.Contains("2: ТЫ, " + Nickname + " - [5 встать]", Do("click 7"));
            Assert.Contains("2: свободно - [7 сесть]", Do("click встать"));
            Assert.Contains("0: ТЫ, " + Nickname + " - [5 встать]", Do("click 5"));

            // While a round runs, the start button is shown as off.
            Assert.Contains("[6 (off) РАЗДАЧА ИДЁТ]", Do("click НАЧАТЬ РАЗДАЧУ"));
            WaitFor(">>> ТВОЯ СТАВКА");
        }

        [Fact]
        public void BetsAreSetByStepsAndASkippedOrRunOutBetSitsTheRoundOut()
        {
            OpenRoom(5, 0);
            Do("click сесть");
            Do("click НАЧАТЬ РАЗДАЧУ");
            // The bet prompt opens at the table's 10 and shows the seconds left.
            string screen = WaitFor(">>> ТВОЯ СТАВКА: 10 - 15 с <<<");
            Assert.Contains("[7 +10] [8 +25] [9 +100] [10 сброс]\n[11 СТАВИТЬ 10] [12 ПРОПУСТИТЬ]", screen);

            Do("click ПРОПУСТИТЬ");
            screen = WaitFor("Раздача окончена");
            Assert.Contains("0: ТЫ, " + Nickname + " - [5 встать]", screen);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            // 14.5 s later the prompt still stands. Within one more second the unanswered bet ends
            // the round with the seat sat out, its bankroll at 1000 and no stake.
            Program.Run(14.5f);
            Assert.Contains(">>> ТВОЯ СТАВКА", Player.Screen);
            Assert.Contains("Счёт: 1000   ставка в игре: -", WaitFor("Раздача окончена", 1f));

            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            // The amount starts at 10: +100 gives 110, then +25 and +10 give 145 (the second
            // click's screen shows it), reset goes back to 10 rather than 0, and +25 gives 35.
            Assert.Contains("[11 СТАВИТЬ 110]", Do("click +100"));
            Assert.Contains("[11 СТАВИТЬ 145]", Do("click +25") + Do("click +10"));
            Assert.Contains("[11 СТАВИТЬ 10]", Do("click сброс"));
            Assert.Contains("[11 СТАВИТЬ 35]", Do("click +25"));
            Do("click СТАВИТЬ 35");
            // Placing 35 takes it from the bankroll at once: 1000 − 35 = 965.
            WaitFor("Счёт: 965   ставка в игре: 35");
        }

        [Fact]
        public void InsuranceIsOfferedAgainstTheDealersAceAndSettled()
        {
            GameObject table = OpenRoom(5, 0);
            Do("click сесть");
            // The seat gets 10 and 9 (19). The dealer's up card, rank 1, brings the insurance
            // offer, and its hole card is 7.
            Stack(table, 10, 1, 9, 7);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            Do("click СТАВИТЬ 10");

            string screen = WaitFor("У дилера туз. Берёшь страховку за половину ставки?");
            Assert.Contains("[7 СТРАХОВКА] [8 БЕЗ СТРАХОВКИ]", screen);
            Do("click СТРАХОВКА");
            // Insurance costs half the 10 bet: 1000 − 10 − 5 = 985 before the turn.
            Assert.Contains("Счёт: 985", WaitFor(">>> ТВОЙ ХОД"));

            Do("click ПАС");
            screen = WaitFor("Раздача окончена");
            Assert.Contains("ДИЛЕР: T♠ 7♠", screen);
            Assert.Contains("10♠ 9♠ = 19 [Win]", screen);
            // The dealer's 18 loses to 19. The won bet returns 20 and the insurance is lost: 985 +
            // 20 = 1005.
            Assert.Contains("Счёт: 1005", screen);
        }

        [Fact]
        public void TurnsOfferWhatTheRulesAllowBotsAndDealerPlayAndHandsSettle()
        {
            GameObject table = OpenRoom(5, 1);
            // With one bot at seat 0, button 6 seats the player at seat 1, which the asserts below
            // read.
            Do("click 6");
            // Bot 5 6 doubles on 11 and draws 9; the player splits 8 8 (10 and 3), stands on 18,
            // doubles 11 and draws 10; the dealer's 16 draws 10 and busts.
            Stack(table, 5, 8, 6, 6, 8, 10, 9, 10, 3, 10, 10);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            Do("click СТАВИТЬ 10");

            string screen = WaitFor(">>> ТВОЙ ХОД");
            // The bot, seated first, has already played its double when the player's turn comes.
            Assert.Contains("0: бот 5♠ 6♠ 9♠ = 20", screen);
            // On the first two cards of the pair, all five actions are offered.
            Assert.Matches(@"\[\d+ ЕЩЁ\] \[\d+ ПАС\]\n\[\d+ ДАБЛ\] \[\d+ СПЛИТ\] \[\d+ СДАТЬСЯ\]", screen);
            Do("click СПЛИТ");
            screen = WaitFor("(off) СПЛИТ]");
            Assert.Contains("8♠ 10♠ = 18 8♠ 3♠ = 11", screen);
            // The first split hand, 8 10, is up: double stays on, split is off for cards that are
            // not a pair, and surrender is off after a split.
            Assert.Matches(@"\[\d+ ДАБЛ\] \[\d+ \(off\) СПЛИТ\] \[\d+ \(off\) СДАТЬСЯ\]", screen);
            Do("click ПАС");
            // Standing on 18 is announced for seat 1 before the second hand's turn.
            WaitFor("место 1: пас");
            WaitFor("\nТВОЙ ХОД\n");
            Do("click ДАБЛ");

            screen = WaitFor("Раздача окончена");
            Assert.Contains("ДИЛЕР: 6♠ 10♠ 10♠", screen);
            Assert.Contains("0: бот 5♠ 6♠ 9♠ = 20 [Win]", screen);
            Assert.Contains("8♠ 10♠ = 18 [Win] 8♠ 3♠ 10♠ = 21 [Win]", screen);
            // The stakes are 10, plus 10 for the split and 10 for the double, and all three win:
            // 1000 + 30 = 1030.
            Assert.Contains("Счёт: 1030", screen);
            // The bot's bankroll after its won double is read from the table round, not from the
            // HUD.
            Assert.Equal(1200, table.GetComponent<TableRound>().GetBankroll(0));
            // The seat's score label holds the nickname over both hand totals, with split hands
            // joined by " / ".
            Assert.Equal(Nickname + "\n18 / 21", table.GetComponent<TableView>().GetSeat(1).transform.Find("Score").GetComponent<TextMesh>().text);
        }

        [Fact]
        public void TheViewLaysOutSeatsDealsCardsShowsScoresChipsGesturesAndTheSeatCamera()
        {
            // Three seats and one bot; button 6 again seats the player at seat 1, and seat 2 stays
            // empty.
            GameObject table = OpenRoom(3, 1);
            var view = table.GetComponent<TableView>();
            Do("click 6");
            // Bot 10 A is a blackjack; the player's 10 5 hits a 3 and stands; the dealer's 4 10
            // draws 10 and busts.
            Stack(table, 10, 10, 4, 1, 5, 10, 3, 10);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            Do("click СТАВИТЬ 10");
            WaitFor(">>> ТВОЙ ХОД");
            Program.Run(1f);

            Assert.Equal(3, view.SeatCount);
            // Seat objects beyond SeatCount exist but are inactive.
            Assert.False(view.Seats[3].gameObject.activeSelf);
            foreach (SeatView seat in view.Seats.Take(3))
            {
                // Each active seat sits on the circle of Radius around the table (to 3 decimal
                // places) and faces the table's centre within 0.1°.
                Assert.Equal(view.Radius, seat.transform.localPosition.magnitude, 3);
                Assert.True(Vector3.Angle(seat.transform.forward, view.transform.position - seat.transform.position) < 0.1f);
            }
            Assert.NotNull(view.DealerAnchor.Find("Figure"));
            // There are two cards each at the player's first hand and at the dealer, matched by
            // position within 0.1.
            CardsAt(table, view.GetSeat(1).GetHandAnchor(0), 2);
            CardsAt(table, view.DealerAnchor, 2);

            // Labels come in seat order, then the dealer: the bot's 21, the player's name over 15,
            // empty seat 2's blank, and the dealer's up card 4 with the hole card hidden.
            Assert.Equal(new[] { "21", Nickname + "\n15", "", "4+?" }, Labels(view));
            ChipView[] chips = table.GetComponentsInChildren<ChipView>().OrderBy(chip => chip.Denomination).ToArray();
            // There is one chip each: the player's 10 and a 100 for the bot, each on its own
            // seat's bet box.
            Assert.Equal(new[] { 10, 100 }, chips.Select(chip => chip.Denomination));
            Assert.True(view.GetSeat(1).BetBox.position == chips[0].transform.position);
            Assert.True(view.GetSeat(0).BetBox.position == chips[1].transform.position);

            Do("click ЕЩЁ");
            WaitFor("= 18");
            // Gestures are checked as Animator bools on each seat's figure.
            Assert.True(Figure(view, 1).GetBool(Animator.StringToHash("OneMoreCard")));
            Do("click ПАС");
            WaitFor("Раздача окончена");
            Assert.True(Figure(view, 1).GetBool(Animator.StringToHash("Avoid")));
            Assert.True(Figure(view, 0).GetBool(Animator.StringToHash("Cheer")));
            // The dealer's 4 and 10 drew a 10, so 24 shows once the hole card is up.
            Assert.Equal(new[] { "21", Nickname + "\n18", "", "24" }, Labels(view));

            Transform camera = Camera.main.transform;
            Vector3 overview = camera.position;
            // F moves the main camera to the player's seat figure. Escape leaves the cursor
            // unlocked and visible, and F again brings the camera back to the saved overview
            // position.
            Do("key F");
            Assert.Equal(view.GetSeat(1).transform.Find("Figure/BodyYaw/CameraPitch").position, camera.position);
            Do("key Escape");
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            Do("key F");
            Assert.Equal(overview, camera.position);

            // A dealer's natural is revealed while its hole card still flies (a flight longer
            // than the card pause); it lands face up.
            table.GetComponent<TableCardPresenter>().Set("_flightSeconds", 1f);
            // Bot 10 9, player 10 9, and the dealer shows 10 with rank 1 in the hole, a natural,
            // so the round ends after the bets with no turn.
            Stack(table, 10, 10, 10, 9, 9, 1);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            Do("click СТАВИТЬ 10");
            WaitFor("Раздача окончена");
            Program.Run(1f);
            // Every card lying at the dealer anchor must have its up axis within 0.1° of the
            // anchor's up axis.
            Assert.All(table.GetComponentsInChildren<CardView>().Where(card => Vector3.Distance(card.transform.position, view.DealerAnchor.position) < 0.1f),
                card => Assert.True(Vector3.Angle(view.DealerAnchor.rotation * Vector3.up, card.transform.rotation * Vector3.up) < 0.1f));
        }

        /// <summary>
        /// Counts the table's cards lying within 0.1 of the anchor.
        /// </summary>
        private static void CardsAt(GameObject table, Transform anchor, int count) =>
            Assert.Equal(count, table.GetComponentsInChildren<CardView>()
                .Count(card => Vector3.Distance(card.transform.position, anchor.position) < 0.1f));

        /// <summary>
        /// Score texts of the active seats in seat order, then the dealer's.
        /// </summary>
        private static string[] Labels(TableView view) =>
            view.Seats.Take(view.SeatCount).Select(seat => seat.transform).Append(view.DealerAnchor)
                .Select(anchor => anchor.Find("Score").GetComponent<TextMesh>().text).ToArray();

        private static Animator Figure(TableView view, int seat) =>
            view.GetSeat(seat).transform.Find("Figure").GetComponent<Animator>();

        [Fact]
        public void TheStandAloneScenePlaysTheSameTableWithoutALobby()
        {
            BlackjackScene.Build();
            // SettleTime lets the start finish before the screen is read.
            Program.Run(Program.SettleTime);
            string screen = Player.Screen;
            // The room list is absent without a lobby. Seats 0 to 4 all start with bots, on
            // buttons 1 to 5.
            Assert.DoesNotContain("Комнаты", screen);
            Assert.Contains("0: бот - [1 сесть]", screen);
            Assert.Contains("4: бот - [5 сесть]", screen);

            // The first sit button takes seat 0 from its bot.
            Assert.Contains("0: ТЫ, " + Nickname + " - [1 встать]", Do("click сесть"));
            // The table is the one active root in the active scene that holds a TableRound.
            GameObject table = SceneManager.GetActiveScene().GetRootGameObjects().Single(root => root.activeSelf && root.GetComponent<TableRound>() != null);
            // With no ranks every card is a ten, so every hand is 20 against the dealer's 20 and
            // pushes, leaving 1000.
            Stack(table);
            Do("click НАЧАТЬ РАЗДАЧУ");
            WaitFor(">>> ТВОЯ СТАВКА");
            Do("click СТАВИТЬ 10");
            WaitFor(">>> ТВОЙ ХОД");
            Do("click ПАС");

            screen = WaitFor("Раздача окончена");
            Assert.Contains("ДИЛЕР: 10♠ 10♠", screen);
            Assert.Contains("4: бот 10♠ 10♠ = 20 [Push]", screen);
            Assert.Contains("Счёт: 1000", screen);
        }

        [Fact]
        public void AQueuedNewRoundIsCaughtUpToAndCardsAndSettlementsHold()
        {
            var queue = new PresentationQueue(0.5f, 1f);
            var shown = new List<string>();
            // A "!" marks an event shown while the queue is catching up.
            queue.EventShown += shownEvent => shown.Add(shownEvent.Type + (queue.IsCatchingUp ? "!" : ""));
            Card card = new Card(Rank.Two, Suit.Clubs, new CardId(0));
            foreach (RoundEvent queued in new[] { RoundEvent.RoundStarted(), RoundEvent.CardDealt(0, 0, card), RoundEvent.HandSettled(0, 0, HandOutcome.Win, 20), RoundEvent.RoundEnded() })
                queue.Enqueue(queued);

            // Traced: the first zero tick shows RoundStarted and the second shows CardDealt. After
            // 0.4 s nothing more shows; at 0.5 s HandSettled shows; 0.9 s after that, RoundEnded
            // is still held.
            queue.Tick(0f);
            queue.Tick(0f);
            queue.Tick(0.4f);
            Assert.Equal(new[] { "RoundStarted", "CardDealt" }, shown);
            queue.Tick(0.1f);
            queue.Tick(0.9f);
            Assert.Equal(3, shown.Count);

            // With a new round queued behind the held RoundEnded, one zero tick shows RoundEnded
            // while catching up and then the new RoundStarted, leaving its CardDealt pending.
            queue.Enqueue(RoundEvent.RoundStarted());
            queue.Enqueue(RoundEvent.CardDealt(0, 0, card));
            queue.Tick(0f);
            Assert.Equal(new[] { "RoundStarted", "CardDealt", "HandSettled", "RoundEnded!", "RoundStarted" }, shown);
            Assert.Equal(1, queue.PendingCount);
        }

        [Fact]
        public void ThePlayersAnswersOnTheServerAreCheckedAndRunOut()
        {
            var rules = new RulesConfig();
            var seat = new Seat(0, new Bankroll(100));
            // The seat's bankroll is 100, and the 15 s given to the provider matches the
            // Player.Frame(15f) calls after which answers run out.
            var provider = new NetworkPlayerProvider(100, 15f);

            foreach (int amount in new[] { 5, 120, 600 })
            {
                // Each of 5, 120 and 600 is dropped and no bet is placed; then 100, the whole
                // bankroll, is placed.
                provider.SubmitBet(amount);
                Assert.Equal(BetDecision.NotReady, provider.DecideBet(seat, rules, out _));
            }
            provider.SubmitBet(100);
            Assert.Equal((BetDecision.Placed, 100), (provider.DecideBet(seat, rules, out Bet bet), bet.Amount));
            // An accepted bet is taken once; asking again gets no answer until another is
            // submitted.
            Assert.Equal(BetDecision.NotReady, provider.DecideBet(seat, rules, out _));
            Player.Frame(15f);
            Assert.Equal(BetDecision.SitOut, provider.DecideBet(seat, rules, out _));

            seat.PlaceInitialBet(new Bet(10));
            seat.GetHand(0).AddCard(new Card(Rank.Ten, Suit.Clubs, new CardId(0)));
            seat.GetHand(0).AddCard(new Card(Rank.Nine, Suit.Clubs, new CardId(1)));
            var turn = new TurnContext(seat, 0, new Card(Rank.Ace, Suit.Clubs, new CardId(2)), rules);
            // Splitting 10 9 is not allowed, so the submitted answer is refused on both asks, and
            // insurance stays undecided.
            provider.SubmitAction(PlayerAction.Split);
            Assert.False(provider.TryGetAction(turn, out _));
            Assert.False(provider.TryGetAction(turn, out _));
            Assert.Equal(InsuranceDecision.NotReady, provider.DecideInsurance(turn));
            // Once the time runs out, the turn falls to Stand and insurance to Decline.
            Player.Frame(15f);
            Assert.Equal((true, PlayerAction.Stand), (provider.TryGetAction(turn, out PlayerAction action), action));
            Assert.Equal(InsuranceDecision.Decline, provider.DecideInsurance(turn));
        }

        [Fact]
        public void ABlackjackRoomWithOptionsIsRefused()
        {
            Start();
            // The options string itself parses; the Blackjack room is what refuses it.
            Assert.True(GameOptions.TryParse("deck=Full52", out GameOptions options, out _));

            Registry.AskToCreateRoom("blackjack", 3, 1, options);
            // Lets the request reach the lobby and its answer reach the screen.
            Program.Run(Program.SettleTime);

            Assert.Contains("Настройки комнаты не приняты.", Player.Screen);
        }

        [Fact]
        public void ChipsStackFromTheLargestAndASetThatCannotCoverTheBetFails()
        {
            var stack = new List<int>();
            // Largest chip first: 180 = 100 + 3 × 25 + 5.
            ChipDenominations.Split(180, ChipDenominations.Default, stack);
            Assert.Equal(new[] { 100, 25, 25, 25, 5 }, stack);
            // With only 25s, 30 leaves 5 that no chip covers, so Split throws.
            Assert.Throws<InvalidOperationException>(() => ChipDenominations.Split(30, new[] { 25 }, stack));
        }
    }
}
