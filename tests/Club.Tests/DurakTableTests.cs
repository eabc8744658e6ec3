/*
 * Tests of the Durak table (001) as the start joins it: a room opened from the lobby HUD, the
 * table's HUD on F2, a seat taken from a bot and played with the HUD's buttons, games run to their
 * end, the lobby's options in the game, emotes and pointing through the feed; then the rules these
 * rest on (which moves SubmitDecision hands on, which room options the table accepts).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClubPlayer;
using Durak.Core.Client;
using Durak.Core.Game;
using Durak.Net.Table;
using FishNet.Managing;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Net;
using UnityEngine.SceneManagement;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    public sealed class DurakTableTests : WorldTest
    {
        /// <summary>
        /// Both fields are set by OpenRoom, which must run before State, Playable or PlayOn are
        /// used.
        /// </summary>
        private NetworkManager _manager;
        private DurakTableFeed _feed;

        /// <summary>
        /// The client state may be null before the feed has built it, which the options test checks
        /// for.
        /// </summary>
        private DurakClientState State => _feed.ClientState;

        /// <summary>The events a seat's own decisions make.</summary>
        private static readonly DurakEventType[] Moves =
        {
            DurakEventType.Attacked, DurakEventType.Defended, DurakEventType.Transferred,
            DurakEventType.TakeDeclared, DurakEventType.ThrownIn, DurakEventType.Passed,
        };

        /// <summary>Opens a Durak room of bots from the lobby HUD with these choices, then F2.</summary>
        private string OpenRoom(int seats, params string[] choices)
        {
            _manager = Start();
            Do("click Дурак");
            foreach (string choice in choices)
                Do("click " + choice);
            Do("set 13 " + seats);
            Do("set 14 " + seats);
            Do("click Создать комнату");
            // The room registry sits on the Lobby root of the network manager's scene. Its
            // CurrentRoom names the room scene, whose single root carries the feed.
            var registry = _manager.gameObject.scene.GetRootGameObjects().First(root => root.name == "Lobby").GetComponent<RoomRegistry>();
            _feed = SceneManager.GetSceneByName("Room " + registry.CurrentRoom).GetRootGameObjects().Single().GetComponent<DurakTableFeed>();
            // Returns the screen after F2, so callers can read the table's HUD from it.
            return Do("key F2");
        }

        /// <summary>
        /// Runs whole frames until done holds or the time runs out. It then calls done once more,
        /// so a condition met on the last frame still counts.
        /// </summary>
        private static bool RunUntil(Func<bool> done, float seconds)
        {
            for (float time = 0f; time < seconds && !done(); time += Program.FrameTime)
                Player.Frame(Program.FrameTime);
            return done();
        }

        /// <summary>What the engine and the network log while this runs.</summary>
        private static string Logged(Action run)
        {
            var log = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(log);
            try
            {
                run();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }

        /// <summary>
        /// First throws if the id is not in the hand.
        /// </summary>
        private Card InHand(CardId id) => State.Hand.First(card => card.Id == id);

        /// <summary>A card of the hand that the options allow for this play, or null.</summary>
        private Card? Playable(CardPlay play)
        {
            // PlayAt holds flags, so a card counts when it shares any flag with play. The first
            // such card, in options order, is the one returned.
            for (int i = 0; i < _feed.Options.CardCount; i++)
                if ((_feed.Options.PlayAt(i) & play) != 0)
                    return InHand(_feed.Options.CardAt(i));
            return null;
        }

        private static string Click(Card card) => Do("click " + CardText.Short(card));

        /// <summary>The local turn as a plain player takes it: any card, beat or take, pass.</summary>
        private void PlayOn()
        {
            // Attacks with the first allowed card, or defends with one if any can beat. Otherwise
            // it takes in defence and passes in a throw-in. Value throws if the options allow no
            // attack card.
            if (_feed.MyTurnPhase == GamePhase.Attack)
                Click(Playable(CardPlay.Attack).Value);
            else if (_feed.MyTurnPhase == GamePhase.Defense && Playable(CardPlay.Defend) is Card beat)
                Click(beat);
            else
                Do(_feed.MyTurnPhase == GamePhase.Defense ? "click Беру" : "click Пас");
        }

        [Fact]
        public void F2ShowsTheGameTrumpCountsAndEverySeat()
        {
            string screen = OpenRoom(3);

            Assert.Contains("Дурак — партия 1", screen);
            Assert.Matches("Козырь — под колодой: (T|B|D|K|[0-9]+)[♠♣♦♥]", screen);
            // 18 cards remain: 36 minus three hands of six.
            Assert.Contains("Колода: 18   бито: 0", screen);
            for (int seat = 0; seat < 3; seat++)
                Assert.Contains(seat + ": бот — карт 6", screen);
            // A second F2 hides the table HUD again.
            Assert.DoesNotContain("Дурак — партия", Do("key F2"));
        }

        [Fact]
        public void ASeatTakenFromABotPlaysEveryMoveFromTheHud()
        {
            OpenRoom(2);
            string screen = Do("click Сесть");
            Assert.Contains("0: " + _manager.GetComponent<LocalPlayer>().Identity.Nickname + " (вы) — карт", screen);
            foreach (Card card in State.Hand)
                Assert.Matches(@"\[\d+ " + CardText.Short(card) + @"\]", screen);
            var mine = new List<DurakEvent>();
            _feed.EventReceived += (gameEvent, replay) =>
            {
                // Replayed events are skipped, so only moves made during this run are recorded.
                if (gameEvent.Seat == 0 && Moves.Contains(gameEvent.Type) && !replay)
                    mine.Add(gameEvent);
            };

            var done = new HashSet<DurakEventType>();
            // Made checks that the newest own move is the one just made, then marks that move type
            // as covered.
            void Made(DurakEventType type)
            {
                Assert.Equal(type, mine.Last().Type);
                done.Add(type);
            }
            bool refused = false;
            // Stops after 400 turns, or once a refusal and all six move types have been seen, or
            // when 60 seconds pass without a turn.
            for (int turn = 0; turn < 400 && !(refused && done.Count == Moves.Length) && RunUntil(() => _feed.IsMyTurn, 60f); turn++)
            {
                screen = Player.Screen;
                if (_feed.MyTurnPhase == GamePhase.Attack)
                {
                    Click(Playable(CardPlay.Attack).Value);
                    Made(DurakEventType.Attacked);
                }
                else if (_feed.MyTurnPhase == GamePhase.ThrowIn)
                {
                    if (!done.Contains(DurakEventType.ThrownIn) && Playable(CardPlay.ThrowIn) is Card extra)
                    {
                        Click(extra);
                        Made(DurakEventType.ThrownIn);
                    }
                    else
                    {
                        Do("click Пас");
                        Made(DurakEventType.Passed);
                    }
                }
                else
                {
                    // When the transfer button is shown marked with x, it is clicked first, and
                    // the screen is read again before choosing a defence.
                    if (screen.Contains(" x Перевести картой]"))
                        screen = Do("click Перевести картой");
                    // wrong is the first card of the hand whose options lack Defend, used below to
                    // provoke a refusal.
                    Card? wrong = State.Hand.Where(card => (_feed.Options.PlaysOf(card.Id) & CardPlay.Defend) == 0).Cast<Card?>().FirstOrDefault();
                    if (!done.Contains(DurakEventType.Transferred) && Playable(CardPlay.Transfer) is Card over)
                    {
                        Do("click Перевести картой");
                        Click(over);
                        Made(DurakEventType.Transferred);
                    }
                    else if (!refused && wrong is Card bad)
                    {
                        // The refused click adds no own event.
                        int before = mine.Count;
                        Assert.Contains("Так ходить нельзя — выберите другую карту.", Click(bad));
                        Assert.Equal(before, mine.Count);
                        refused = true;
                    }
                    else if (!done.Contains(DurakEventType.Defended) && Playable(CardPlay.Defend) is Card answer)
                    {
                        // The pair is chosen with its button, then the card beats it.
                        Match pair = Regex.Match(screen, @"\[(\d+) ▶ " + Regex.Escape(CardText.Short(State.Table[0].Attack) + " ← ?") + @"\]");
                        Assert.True(pair.Success);
                        Do("click " + pair.Groups[1].Value);
                        Click(answer);
                        Made(DurakEventType.Defended);
                        // The own Defended event carries pair 0 as its number and the answering
                        // card.
                        Assert.Equal((0, answer), (mine.Last().Number, mine.Last().Cards[0]));
                    }
                    else
                    {
                        Do("click Беру");
                        Made(DurakEventType.TakeDeclared);
                    }
                }
            }
            Assert.True(refused);
            Assert.Equal(Moves.Length, done.Count);

            // A turn left to run out is played for the seat by the stand-in bot.
            Assert.True(RunUntil(() => _feed.IsMyTurn, 60f));
            int made = mine.Count;
            Program.Run(19f);
            Assert.Equal(made, mine.Count);
            Program.Run(1.5f);
            Assert.True(mine.Count > made);
        }

        [Fact]
        public void StandingUpHandsTheSeatToABotAndGamesRunToTheirEndOneAfterAnother()
        {
            OpenRoom(2);
            Do("click Сесть");
            string screen = Do("click Встать");
            Assert.Contains("0: бот — карт", screen);
            Assert.Contains("Сядьте на место бота, чтобы играть.", screen);

            // Waits up to 600 s for the end message while capturing the log.
            string log = Logged(() => Assert.True(RunUntil(() => Player.Screen.Contains("Партия окончена"), 600f)));
            Assert.Matches("Партия окончена: (дурак — место [01]|ничья)", Player.Screen);
            // The server's game and the client's state rebuilt from the events that crossed the
            // network tell the same end.
            string[] ends = log.Split('\n').Where(line => line.StartsWith("DurakTableFeed")).Select(line => line.Substring(line.IndexOf("): ") + 3)).ToArray();
            Assert.Equal(2, ends.Length);
            Assert.Equal(ends[0], ends[1]);

            // The ended game stays on the HUD for at least 4 s; game 2 shows by 5.5 s.
            Program.Run(4f);
            Assert.Contains("Дурак — партия 1", Player.Screen);
            Program.Run(1.5f);
            Assert.Contains("Дурак — партия 2", Player.Screen);
        }

        [Fact]
        public void TheLobbysOptionsReachTheGame()
        {
            string screen = OpenRoom(4, "52", "Без козыря", "Соседи", "Нет");
            Assert.Contains("Без козыря", screen);
            // 28 cards remain: 52 minus four hands of six.
            Assert.Contains("Колода: 28   бито: 0", screen);
            Do("click Сесть");

            bool refused = false, opposite = false;
            for (float time = 0f; time < 900f && !(refused && opposite); time += Program.FrameTime)
            {
                Player.Frame(Program.FrameTime);
                // Frames with no state, a finished game or no defender are skipped.
                if (State == null || State.IsFinished || State.Defender < 0)
                    continue;
                // Only the defender's neighbours throw in: seat 0 is never offered it from across.
                var active = Enumerable.Range(0, 4).Where(seat => !State.OutSeats.Contains(seat)).ToList();
                int at = active.IndexOf(State.Defender);
                // Neighbours wrap around the active seats. With seats 0 to 3 active and defender
                // 2, the neighbours are 1 and 3, so seat 0 is across.
                bool neighbour = active[(at + 1) % active.Count] == 0 || active[(at + active.Count - 1) % active.Count] == 0;
                var ranks = State.Table.SelectMany(pair => pair.Defense.HasValue ? new[] { pair.Attack.Rank, pair.Defense.Value.Rank } : new[] { pair.Attack.Rank });
                if (_feed.Options.Phase == GamePhase.ThrowIn)
                    Assert.True(neighbour);
                // opposite records a moment when seat 0 sits across from another seat's defence
                // while holding a table rank, a throw-in it is never offered.
                opposite |= !neighbour && State.Defender != 0 && State.Hand.Any(card => ranks.Contains(card.Rank));
                Assert.Null(Playable(CardPlay.Transfer));
                if (!_feed.IsMyTurn)
                    continue;

                // Transfer is off: a card of the attack's rank sent as a transfer is refused.
                Card? same = State.Hand.Where(card => State.Table.Count == 1 && card.Rank == State.Table[0].Attack.Rank).Cast<Card?>().FirstOrDefault();
                if (!refused && _feed.MyTurnPhase == GamePhase.Defense && same is Card card)
                {
                    Do("click Перевести картой");
                    Assert.Contains("Так ходить нельзя — выберите другую карту.", Click(card));
                    // The second click leaves the HUD as it was before the first one.
                    Do("click Перевести картой");
                    refused = true;
                }
                PlayOn();
            }
            Assert.True(refused && opposite);
        }

        [Fact]
        public void EmotesGoThroughTheServerAndBackWithTheirCooldown()
        {
            OpenRoom(2);
            Do("click Сесть");
            var shown = new List<(int, DurakEmote)>();
            _feed.EmoteShown += (seat, emote) => shown.Add((seat, emote));

            _feed.SendEmote(DurakEmote.Nose);
            // The pistol, sent 0.5 s after the nose, falls within the cooldown and never shows.
            // The middle finger, sent after the cooldown, arrives within 0.2 s.
            Program.Run(0.5f);
            _feed.SendEmote(DurakEmote.Pistol);
            Program.Run(_feed.CooldownSeconds);
            Assert.Equal(new[] { (0, DurakEmote.Nose) }, shown);
            _feed.SendEmote(DurakEmote.MiddleFinger);
            Program.Run(0.2f);
            Assert.Equal(new[] { (0, DurakEmote.Nose), (0, DurakEmote.MiddleFinger) }, shown);
        }

        [Fact]
        public void SubmitDecisionHandsOnOnlyTheCallersOwnSeatsMoveAtTheCurrentVersion()
        {
            OpenRoom(2);
            var table = _feed.GetComponent<DurakTable>();
            var mine = new List<DurakEventType>();
            _feed.EventReceived += (gameEvent, replay) =>
            {
                if (gameEvent.Seat == 0 && Moves.Contains(gameEvent.Type) && !replay)
                    mine.Add(gameEvent.Type);
            };
            // Waits, playing on, for a bout that the bot at seat 1 is still to open against seat 0.
            bool BotToAttackMe() => RunUntil(() =>
            {
                if (_feed.IsMyTurn)
                    PlayOn();
                // The wait ends on a fresh bout in which bot 1 attacks seat 0 and nothing is on
                // the table yet.
                return State.Attacker == 1 && State.Defender == 0 && State.Table.Count == 0 && !State.IsFinished;
            }, 300f);

            // A spectator's move reaches no seat.
            Assert.Empty(Logged(() =>
            {
                // A decision sent before taking a seat logs nothing and does not mark a move as
                // rejected.
                table.SubmitDecision(DurakDecision.Pass());
                Program.Run(0.2f);
            }));
            Assert.False(_feed.LastMoveRejected);

            // A move sent before the seat's turn carries an old version and is refused then.
            Do("click Сесть");
            Assert.True(BotToAttackMe());
            // Sent before the bot has attacked, so it carries an older version than the turn it
            // reaches.
            table.SubmitDecision(DurakDecision.Defend(0, State.Hand[0]));
            Assert.True(RunUntil(() => _feed.IsMyTurn, 5f));
            Program.Run(0.1f);
            Assert.True(_feed.LastMoveRejected);
            // Only the bot's attack card lies on the table.
            Assert.Single(State.Table);

            // A take stands whatever happened since it was sent.
            Do("click Беру");
            Assert.True(BotToAttackMe());
            mine.Clear();
            // The take is sent before the attack lands, yet it is recorded as the only own move
            // once the attack card is on the table.
            table.SubmitDecision(DurakDecision.Take());
            Assert.True(RunUntil(() => State.Table.Count == 1, 5f));
            Program.Run(0.2f);
            Assert.Equal(new[] { DurakEventType.TakeDeclared }, mine);
            Assert.False(_feed.LastMoveRejected);
        }

        [Theory]
        [InlineData("deck=Full52;trump=None;throwin=Neighbors;transfer=false", true)]
        [InlineData("", true)]
        [InlineData("deck=Big", false)]
        [InlineData("deck=7", false)]
        [InlineData("transfer=maybe", false)]
        public void TheTableAcceptsOnlyOptionsItCanRead(string text, bool accepted)
        {
            NetworkManager manager = Start();
            // Every text here parses as options; whether the table can read them is left to
            // TryOpenRoom.
            Assert.True(GameOptions.TryParse(text, out GameOptions options, out _));
            var settings = new RoomSettings { Game = new GameId("durak"), SeatCount = 4, BotCount = 4, Options = options };

            // A room the table refuses is reported as BadSettings, and an accepted one as None.
            Assert.Equal(accepted, manager.GetComponent<RoomHost>().TryOpenRoom(settings, out _, out RoomProblem problem));
            Assert.Equal(accepted ? RoomProblem.None : RoomProblem.BadSettings, problem);
        }
    }
}
