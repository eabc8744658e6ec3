/*
 * Tests of the Durak table's 3D view (006 with 002's cards and avatars) as the start joins it: a
 * room of bots opened from the lobby HUD, a seat taken from the table's panel with the camera in the
 * seat's eyes and back over the table, a game played with the arrow keys, Enter and mouse clicks on
 * the cards until its standings show, with every card in its place whenever the view is idle;
 * emotes, gestures, gazes and the pointing arm; look mode. Then the rules these rest on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClubPlayer;
using Durak.Core.Bouts;
using Durak.Core.Cards;
using Durak.Core.Client;
using Durak.Core.Game;
using Durak.Net.Table;
using Durak.View.Table;
using FishNet.Managing;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Core.Seats;
using Platform.Net;
using Platform.Runtime.Rooms;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.SceneManagement;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    public sealed class DurakViewTests : WorldTest
    {
        private NetworkManager _manager;
        private GameObject _table;
        private DurakTableFeed _feed;
        private DurakCardPresenter _cards;
        private DurakSeatFigures _figures;

        private DurakClientState State => _feed.ClientState;

        /// <summary>The events a seat's own decisions make.</summary>
        private static readonly DurakEventType[] Moves =
        {
            DurakEventType.Attacked, DurakEventType.Defended, DurakEventType.Transferred,
            DurakEventType.TakeDeclared, DurakEventType.ThrownIn, DurakEventType.Passed,
        };

        /// <summary>Opens a Durak room from the lobby HUD, with bots at all seats unless fewer are given.</summary>
        private string OpenRoom(int seats, int? bots = null)
        {
            _manager = Start();

            Do("click Дурак");
            // With bots omitted, the bot count equals the seat count, so every seat starts with a
            // bot; OpenRoom(4, bots: 1) asks for a single bot among four seats.
            Do("set 13 " + seats);
            Do("set 14 " + (bots ?? seats));
            string screen = Do("click Создать комнату");
            // The room's scene is found by the name built from the registry's CurrentRoom, so this
            // depends on the create click above having made the new room current; Single throws
            // unless that scene has exactly one root.
            var registry = _manager.gameObject.scene.GetRootGameObjects().First(root => root.name == "Lobby").GetComponent<RoomRegistry>();
            _table = SceneManager.GetSceneByName("Room " + registry.CurrentRoom).GetRootGameObjects().Single();
            _feed = _table.GetComponent<DurakTableFeed>();
            _cards = _table.GetComponent<DurakCardPresenter>();
            _figures = _table.GetComponent<DurakSeatFigures>();
            // The fields above are overwritten on every call, and all the helpers below read them,
            // so each test opens its room before using any helper.
            return screen;
        }

        /// <summary>
        /// Frames of Program.FrameTime are stepped until done holds or the simulated seconds run
        /// out, then done is checked once more so a condition met on the last frame still counts.
        /// Done runs up to twice a frame, which lets Carried and Watch sample every frame. If
        /// FrameTime were 0.02, seconds 2 would allow at most 100 frames.
        /// </summary>
        private static bool RunUntil(Func<bool> done, float seconds)
        {
            for (float time = 0f; time < seconds && !done(); time += Program.FrameTime)
                Player.Frame(Program.FrameTime);
            return done();
        }

        /// <summary>
        /// The turn counts as shown only once the view is idle, so tests neither act nor check card
        /// positions while an animation is still running.
        /// </summary>
        private bool MyTurnShown() => _feed.IsMyTurn && _cards.IsIdle;

        /// <summary>
        /// The face offset in the renderer's property block tells which card a view shows,
        /// whichever side of it faces up.
        /// </summary>
        private static Vector4 Face(CardView view)
        {
            var block = new MaterialPropertyBlock();
            view.GetComponent<Renderer>().GetPropertyBlock(block);
            return block.GetVector(Shader.PropertyToID("_FaceUVOffset"));
        }

        /// <summary>
        /// The atlas offset for the card's rank and suit, with zero z and w, compared with Face by
        /// exact equality.
        /// </summary>
        private static Vector4 FaceOf(Card card)
        {
            CardAtlas.GetFaceUvOffset(card.Rank, card.Suit, out float u, out float v);
            return new Vector4(u, v, 0f, 0f);
        }

        /// <summary>
        /// Fetched again on every access, so it includes views created or destroyed since the last
        /// read.
        /// </summary>
        private CardView[] Shown => _table.GetComponentsInChildren<CardView>();

        /// <summary>The view showing this card near a place (a card picked up or beaten off keeps its
        /// face where it shows its back: in another's fan or face down on the discard).</summary>
        private Transform ViewOf(Card card, Vector3 near, float within) =>
            Shown.Single(view => Face(view) == FaceOf(card) && Vector3.Distance(view.transform.position, near) < within).transform;

        /// <summary>
        /// Own cards are searched within 0.2 of this anchor, by ViewOf's distance test.
        /// </summary>
        private Vector3 MyFan => _figures.FanAnchorAt(State.Viewer).position;

        /// <summary>
        /// Layout poses are local to the table, so they are moved into world space before being
        /// compared with view positions.
        /// </summary>
        private Vector3 OnTable(Pose pose) => _table.transform.TransformPoint(pose.position);

        private static Vector3 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        /// <summary>
        /// Invariant formatting writes the coordinates with a dot as the decimal separator,
        /// whatever the current culture.
        /// </summary>
        private static string ClickAt(Vector3 screen) => Do(FormattableString.Invariant($"mouse {screen.x} {screen.y}"));

        /// <summary>Clicks the card where it shows in the own fan: a point of it no card above covers.</summary>
        private string ClickCard(Card card)
        {
            // Nine points are tried in card-local space: three steps along the card from 0.4 to
            // the middle, each at -0.4, 0.4 and the centre across, scaled by 0.063 and 0.09. Each
            // point is projected to the screen and tried with the presenter's own picking, so the
            // click lands only where that picking resolves to this card and not to one lying over
            // it.
            Transform view = ViewOf(card, MyFan, 0.2f);
            foreach (float along in new[] { 0.4f, 0.2f, 0f })
                foreach (float across in new[] { -0.4f, 0.4f, 0f })
                {
                    Vector3 at = OnScreen(view.TransformPoint(new Vector3(across * 0.063f, 0f, along * 0.09f)));
                    if (_cards.TryPickOwnCard(Camera.main, at, out Card picked) && picked.Equals(card))
                        return ClickAt(at);
                }
            throw new InvalidOperationException("no visible point of " + CardText.Short(card));
        }

        /// <summary>Steps the focus with the arrow keys onto the card and plays it with Enter.</summary>
        private string KeyCard(Card card)
        {
            // The first step comes before the focus is checked, so a card that is already focused
            // still gets one step. At most 20 more steps follow, and Enter is pressed even if the
            // card was never reached; the callers' event waits then fail.
            Do("key RightArrow");
            for (int step = 0; step < 20 && !(_cards.TryGetFocusedOwnCard(out Card focused) && focused.Equals(card)); step++)
                Do("key RightArrow");
            return Do("key Enter");
        }

        /// <summary>
        /// CardPlay is tested as bit flags against each hand card's options, and the first match is
        /// returned, or null if none matches; callers that take .Value rely on at least one card
        /// allowing the play.
        /// </summary>
        private Card? Playable(CardPlay play) =>
            State.Hand.Where(card => (_feed.Options.PlaysOf(card.Id) & play) != 0).Cast<Card?>().FirstOrDefault();

        private static void Near(Vector3 expected, Vector3 actual, float within = 0.001f) =>
            Assert.True(Vector3.Distance(expected, actual) < within, $"{actual} is not at {expected}");

        /// <summary>Once the view is idle, every card lies where the state puts it: the pairs, the
        /// trump under the deck's backs, the discard, the own fan and the others' backs.</summary>
        private void AssertCardsInPlace()
        {
            // Every matched view goes into placed: Place fails on a view matched twice, and the
            // count check at the end fails on any view left unmatched, so the view must hold
            // exactly the cards the state implies.
            Assert.True(_cards.IsIdle);
            float height = DurakView.TableHeight;
            var placed = new HashSet<CardView>();
            void Place(Transform view) => Assert.True(placed.Add(view.GetComponent<CardView>()));
            // One unclaimed view is expected within 0.001 of each layer's pose, so count layers
            // need count distinct views.
            void Backs(Func<int, Pose> pose, int count)
            {
                for (int layer = 0; layer < count; layer++)
                    Place(Shown.Single(view => !placed.Contains(view) && Vector3.Distance(view.transform.position, OnTable(pose(layer))) < 0.001f).transform);
            }

            for (int pair = 0; pair < State.Table.Count; pair++)
            {
                // A pair's pose depends on both its index and the number of pairs on the table, so
                // adding a pair moves the earlier ones.
                Place(ViewOf(State.Table[pair].Attack, OnTable(DurakCardLayout.PairAttack(pair, State.Table.Count, height)), 0.001f));
                if (State.Table[pair].Defense is Card defense)
                    Place(ViewOf(defense, OnTable(DurakCardLayout.PairDefense(pair, State.Table.Count, height)), 0.001f));
            }
            // The trump shows only while the deck still has cards, and it counts among
            // DeckRemaining, so one fewer back lies over it. For example, 18 remaining with a
            // trump gives 17 backs, capped at MaxDeckLayers.
            bool trump = State.BottomCard != null && State.DeckRemaining > 0;
            if (trump)
                Place(ViewOf(State.BottomCard.Value, OnTable(DurakCardLayout.TrumpCard(height)), 0.001f));
            Backs(layer => DurakCardLayout.DeckCard(layer, height), Math.Min(State.DeckRemaining - (trump ? 1 : 0), DurakCardPresenter.MaxDeckLayers));
            Backs(layer => DurakCardLayout.DiscardCard(layer, height), Math.Min(State.DiscardCount, DurakCardPresenter.MaxDiscardLayers));
            // Held cards face their holder: the own fan shows its faces to the eyes, the others their backs.
            bool FacesEyes(Transform view) => Vector3.Dot(view.rotation * Vector3.up, Camera.main.transform.position - view.position) > 0f;
            // The seats are counted from the table view, not from the state.
            for (int seat = 0; seat < _table.GetComponent<DurakTableView>().SeatCount; seat++)
            {
                Transform anchor = _figures.FanAnchorAt(seat);
                if (seat == State.Viewer)
                {
                    foreach (Card card in State.Hand)
                    {
                        // ViewOf is called a second time on the next line only to fetch the same
                        // view and test which way it faces.
                        Place(ViewOf(card, anchor.position, 0.2f));
                        Assert.True(FacesEyes(ViewOf(card, anchor.position, 0.2f)));
                    }
                    continue;
                }
                // Another seat shows at most MaxShownPerOpponent backs, so a larger hand shows
                // only the cap; if the cap were 8, a hand of 11 would show 8.
                int backs = Math.Min(State.HandCount(seat), DurakCardPresenter.MaxShownPerOpponent);
                // Only views not yet claimed are counted near the anchor, so cards that were
                // already matched to pairs, the deck or the discard cannot be counted here a
                // second time.
                CardView[] fan = Shown.Where(view => !placed.Contains(view) && Vector3.Distance(view.transform.position, anchor.position) < 0.2f).ToArray();
                Assert.Equal(backs, fan.Length);
                foreach (CardView view in fan)
                {
                    Place(view.transform);
                    Assert.False(FacesEyes(view.transform));
                }
            }
            Assert.Equal(placed.Count, Shown.Length);
        }

        [Fact]
        public void ASpectatorSitsWithTheCameraInTheSeatsEyesLooksAimingAndStandsBackOverTheTable()
        {
            string screen = OpenRoom(3);
            Assert.Contains("Вы смотрите партию. Сядьте за стол, чтобы играть:", screen);
            Assert.Matches(@"\[\d+ Место 0\] \[\d+ Место 1\] \[\d+ Место 2\]", screen);
            Assert.Matches("Козырь: [♠♣♦♥] [а-я]+ · в колоде 18", screen);
            Assert.Matches("бот\nкарт: 6", screen);
            Transform camera = Camera.main.transform;
            // The spectator's pose is saved before sitting, so standing up can be checked to
            // return to it exactly.
            Pose overTable = new Pose(camera.position, camera.rotation);
            Vector3 centre = _table.GetComponent<DurakTableView>().TableCenter;
            // In the spectator view the camera must look at the table's centre to within one
            // degree.
            Assert.True(Vector3.Angle(camera.forward, centre - camera.position) < 1f);
            // Idle figures lay the left hand on the table.
            Assert.Equal(1f, _figures.FigureAt(2).Find("RestRig").GetComponent<UnityEngine.Animations.Rigging.Rig>().weight);

            // After taking seat 1, the camera must match that figure's BodyYaw/CameraPitch
            // transform: position within 0.001, rotation exactly.
            screen = Do("click Место 1");
            Transform eyes = _figures.FigureAt(1).Find("BodyYaw/CameraPitch");
            Near(eyes.position, camera.position);
            Assert.Equal(eyes.rotation, camera.rotation);
            Assert.DoesNotContain("Вы смотрите партию", screen);
            Assert.Contains("Встать]", screen);
            // The own label stands behind the eyes; the club's first view point shows it.
            Assert.DoesNotContain("(вы)", screen);
            // Digit1 shows the own label as the local nickname plus the marker, and Digit0 brings
            // the camera back to within 0.001 of the eyes.
            Assert.Contains(_manager.GetComponent<LocalPlayer>().Identity.Nickname + " (вы)\nкарт: ", Do("key Digit1"));
            Do("key Digit0");
            Near(eyes.position, camera.position);

            // Look mode: F captures the cursor for aiming, Escape frees it, F again ends the mode.
            var look = _table.GetComponent<DurakLookMode>();
            // Look mode is tried only once the player's turn is shown, waiting up to 60 simulated
            // seconds.
            Assert.True(RunUntil(MyTurnShown, 60f));
            // While aiming, the cursor is locked and hidden; Escape keeps look mode on but frees
            // the cursor, and a second F turns look mode off.
            Assert.Contains("Наведите точку на карту и кликните", Do("key F"));
            Assert.True(look.IsAiming);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.Matches("Кликните (свою )?карту", Do("key Escape"));
            Assert.True(look.IsOn);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            Assert.Matches("Кликните (свою )?карту", Do("key F"));
            Assert.False(look.IsOn);

            screen = Do("click Встать");
            Near(overTable.position, camera.position);
            Assert.Equal(overTable.rotation, camera.rotation);
            Assert.Contains("Вы смотрите партию", screen);
        }

        [Fact]
        public void AGameIsPlayedByKeysAndClicksWithEveryCardInPlaceUntilTheStandingsShow()
        {
            // Two seats: the player takes seat 0 and plays the bot at seat 1.
            OpenRoom(2);
            Do("click Место 0");
            var mine = new List<DurakEvent>();
            // Only live events of seat 0 whose types are in Moves are collected; replayed ones are
            // ignored, and the list is cleared before each turn, so Made sees only the response to
            // that turn's input.
            _feed.EventReceived += (gameEvent, replay) =>
            {
                if (gameEvent.Seat == 0 && !replay && Moves.Contains(gameEvent.Type))
                    mine.Add(gameEvent);
            };
            var done = new HashSet<string>();
            // Made waits up to 2 seconds for the latest collected move to have the expected type,
            // then records the step's name; the game loop ends only after all six names are
            // recorded.
            void Made(DurakEventType type, string how)
            {
                Assert.True(RunUntil(() => mine.Count > 0 && mine.Last().Type == type, 2f), how);
                done.Add(how);
            }

            // Cards ride in a figure's fingers, thrown to the table ("Xod") or taken from the deck ("Vziat").
            var carried = new HashSet<string>();
            // A seat is recorded when any card view lies within 0.1 of its arm's grip point,
            // labelled takes or throws by the state playing on animator layer 1. It always returns
            // true, so that it can sit inside a RunUntil condition and sample every frame.
            bool Carried()
            {
                for (int seat = 0; seat < 2; seat++)
                {
                    SeatReach arm = _figures.ReachAt(seat);
                    if (Shown.Any(view => Vector3.Distance(view.transform.position, arm.GripPoint) < 0.1f))
                        carried.Add(seat + (arm.GetComponent<Animator>().GetCurrentAnimatorStateInfo(1).shortNameHash == Animator.StringToHash("Vziat") ? " takes" : " throws"));
                }
                return true;
            }
            // Error output is captured for the whole game, so that error or exception text can be
            // checked afterwards; the finally block restores the writer even if an assertion
            // throws.
            TextWriter error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                // At most 600 turns, each waiting up to 120 seconds for the player's turn or for
                // the end with all six kinds done. A timed-out wait makes RunUntil false and ends
                // the loop, and the IsFinished assertion below then fails.
                for (int turn = 0; turn < 600 && RunUntil(() => Carried() && (MyTurnShown() || done.Count == 6 && State.IsFinished), 120f); turn++)
                {
                    if (done.Count == 6 && State.IsFinished)
                        break;
                    AssertCardsInPlace();
                    string screen = Player.Screen;
                    Assert.Matches(@"Ваш ход — (ходите|отбивайтесь|подкидывайте): \d+ с", screen);
                    mine.Clear();
                    // Attack plays by keys. In the throw-in phase one card is thrown in by a click
                    // the first time it can be, and later turns pass. On defence a transfer is
                    // tried once, then beating a pair, and taking otherwise.
                    if (_feed.MyTurnPhase == GamePhase.Attack)
                    {
                        Assert.Contains("Кликните карту, чтобы сходить.", screen);
                        KeyCard(Playable(CardPlay.Attack).Value);
                        Made(DurakEventType.Attacked, "attack by keys");
                    }
                    else if (_feed.MyTurnPhase == GamePhase.ThrowIn)
                    {
                        if (Playable(CardPlay.ThrowIn) is Card extra && !done.Contains("throw in by a click"))
                        {
                            ClickCard(extra);
                            Made(DurakEventType.ThrownIn, "throw in by a click");
                        }
                        else
                        {
                            Do("click Пас");
                            Made(DurakEventType.Passed, "pass");
                        }
                    }
                    else if (Playable(CardPlay.Transfer) is Card over && !done.Contains("transfer"))
                    {
                        // The transfer mode is chosen with the button before the card is clicked.
                        Do("click Перевести картой");
                        ClickCard(over);
                        Made(DurakEventType.Transferred, "transfer");
                    }
                    else if (Playable(CardPlay.Defend) is Card)
                    {
                        // The last open pair that a card beats is picked on the table, then the card.
                        Suit? trump = State.BottomCard?.Suit;
                        // Open pairs are scanned from the last to the first, and the first pair
                        // with a hand card that beats its attack under the trump wins. With pairs
                        // 0 and 1 open and a card beating both, pair 1 is chosen. The trump suit
                        // is null when there is no bottom card.
                        var (pair, card) = Enumerable.Range(0, State.Table.Count).Reverse().Where(p => !State.Table[p].IsBeaten)
                            .SelectMany(p => State.Hand.Where(c => CardStrength.Beats(c, State.Table[p].Attack, trump)).Select(c => (p, c))).First();
                        Assert.Contains("Кликните свою карту, чтобы побить отмеченную ▼.", screen);
                        // Clicking the pair's attack card on the table marks it; the Defended
                        // event must then give that pair as Number and the clicked card as its
                        // first card.
                        ClickAt(OnScreen(OnTable(DurakCardLayout.PairAttack(pair, State.Table.Count, DurakView.TableHeight))));
                        ClickCard(card);
                        Made(DurakEventType.Defended, "defend the picked pair");
                        Assert.Equal((pair, card), (mine.Last().Number, mine.Last().Cards[0]));
                    }
                    else
                    {
                        Do("click Беру");
                        Made(DurakEventType.TakeDeclared, "take");
                    }
                }
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.DoesNotMatch("Error|Exception", log.ToString());
            Assert.True(State.IsFinished);
            Assert.True(RunUntil(() => _cards.IsIdle, 10f));
            AssertCardsInPlace();
            Assert.Matches(@"Вы — дурак|Дурак — бот \(место 1\)\nВышли:\s1\.\sвы|Ничья — дурака нет", Player.Screen);
            // Both seats must have been seen carrying cards both ways at some point during the
            // game.
            Assert.Equal(new[] { "0 takes", "0 throws", "1 takes", "1 throws" }, carried.OrderBy(how => how));
            Assert.Equal(new[] { "attack by keys", "defend the picked pair", "pass", "take", "throw in by a click", "transfer" }, done.OrderBy(how => how));
        }

        [Fact]
        public void AFreeSeatGoingOutLeavesTheTableFollowingTheGameToItsGameOverPanel()
        {
            // A free seat is played by a bot; one that goes out before the end hides its figure
            // while its last throw is still to be shown.
            OpenRoom(4, bots: 1);
            // Four seats with one bot; the player sits at seat 3.
            Do("click Место 3");
            var seating = _table.GetComponent<ITableSeating>();
            bool freeSeatOut = false;
            // The flag latches: it is set once an out seat is empty while the game is still going,
            // and it is never cleared.
            _feed.ClientStateChanged += () =>
                freeSeatOut |= !State.IsFinished && State.OutSeats.Any(seat => seating.GetOccupancy(seat) == SeatOccupancy.Empty);
            // Games are played until one ends after a free seat went out. Each finished game must
            // show the state's deck count and a standings line, and a new game must begin within
            // 30 seconds.
            while (true)
            {
                Assert.True(RunUntil(() => MyTurnShown() || State.IsFinished, 120f));
                if (!State.IsFinished)
                {
                    PlayOn();
                    continue;
                }
                Assert.True(RunUntil(() => _cards.IsIdle, 10f));
                Assert.Contains($"в колоде {State.DeckRemaining}", Player.Screen);
                Assert.Matches(@"Вы — дурак|Дурак — бот|Ничья — дурака нет", Player.Screen);
                if (freeSeatOut)
                    break;
                Assert.True(RunUntil(() => !State.IsFinished, 30f));
            }
        }

        /// <summary>The local turn played plainly: the first card that attacks, take, pass.</summary>
        private void PlayOn()
        {
            // Attack plays the first attacking card by keys; defence takes; any other phase
            // passes.
            if (_feed.MyTurnPhase == GamePhase.Attack)
                KeyCard(Playable(CardPlay.Attack).Value);
            else
                Do(_feed.MyTurnPhase == GamePhase.Defense ? "click Беру" : "click Пас");
        }

        /// <summary>
        /// The animator's bool of that name tells whether a trigger was set.
        /// </summary>
        private static bool Triggered(Transform figure, string trigger) =>
            figure.GetComponent<Animator>().GetBool(Animator.StringToHash(trigger));

        [Fact]
        public void EmotesPlayOnTheSendersFigureFacesFollowTheGameAndTheArmPointsAtTheFocusedCard()
        {
            OpenRoom(2);
            Do("click Место 0");
            Transform me = _figures.FigureAt(0), bot = _figures.FigureAt(1);

            Assert.Matches(@"\[\d+ Нос\] \[\d+ Пистолет\] \[\d+ Палец\] \[\d+ Палец всем\]", Do("click Эмоции"));
            Assert.False(Triggered(me, "Nos"));
            // After one emote is sent, all four show as off until the cooldown passes; running
            // that long brings them back.
            Assert.Matches(@"\[\d+ \(off\) Нос\] \[\d+ \(off\) Пистолет\] \[\d+ \(off\) Палец\] \[\d+ \(off\) Палец всем\]", Do("click Нос"));
            Assert.True(Triggered(me, "Nos"));
            // Only the sender's figure gets the trigger.
            Assert.False(Triggered(bot, "Nos"));
            Program.Run(_feed.CooldownSeconds);
            Assert.Matches(@"\[\d+ Нос\] \[\d+ Пистолет\]", Player.Screen);

            // The bot's eyes turn to the table's centre when cards are played, to the seat that
            // acts when a bout starts or a defender takes.
            Transform eyes = bot.Find("EyeLookTarget");
            Vector3 centre = _table.GetComponent<DurakTableView>().TableCenter;
            DurakEvent? shown = null;
            float since = 0f, from = 0f;
            Vector3 goal = default;
            // Bout starts and takes aim the bot's eyes at the acting figure's position raised by
            // 1.12, but the bot's own seat 1 aims at the centre; attacks and defences aim at the
            // centre, and any other event clears shown. The starting distance to the goal is
            // stored for Watch.
            _cards.EventShown += (gameEvent, live) =>
            {
                bool atSeat = gameEvent.Type == DurakEventType.BoutStarted || gameEvent.Type == DurakEventType.TakeDeclared;
                bool atCentre = gameEvent.Type == DurakEventType.Attacked || gameEvent.Type == DurakEventType.Defended;
                shown = atSeat || atCentre ? gameEvent : null;
                goal = atSeat && gameEvent.Seat != 1 ? _figures.FigureAt(gameEvent.Seat).position + Vector3.up * 1.12f : centre;
                from = Vector3.Distance(eyes.position, goal);
                since = Time.time;
            };
            var seen = new HashSet<bool>();
            // After 0.3 seconds the eyes must be under 0.7 of their starting distance from the
            // goal, so from 1.0 they must be within 0.7. Seen stores true for seat goals and false
            // for centre goals, so a count of two means both kinds were checked.
            bool Watch()
            {
                if (shown is DurakEvent gameEvent && Time.time - since > 0.3f)
                {
                    Assert.True(Vector3.Distance(eyes.position, goal) < from * 0.7f, gameEvent.Type + " does not turn the bot's eyes");
                    seen.Add(gameEvent.Type == DurakEventType.BoutStarted || gameEvent.Type == DurakEventType.TakeDeclared);
                    shown = null;
                }
                return seen.Count == 2;
            }
            // At most 100 own turns are played plainly until both kinds of gaze are seen.
            for (int turn = 0; turn < 100 && RunUntil(() => Watch() || MyTurnShown(), 60f) && seen.Count < 2; turn++)
                PlayOn();
            Assert.Equal(2, seen.Count);

            // The card focused with the arrow keys draws the own arm, and is announced.
            Assert.True(RunUntil(MyTurnShown, 60f));
            // From no focus, one step focuses index 0 of the hand, as the expected pointing below
            // shows.
            Do("key RightArrow");
            Assert.True(_cards.TryGetFocusedOwnCard(out Card focused));
            SeatReach arm = _figures.ReachAt(0);
            Transform target = me.Find("RightReachTarget");
            // Within a second the reach rig must be fully on; 0.2 seconds more let the arm settle.
            Assert.True(RunUntil(() => me.Find("RightReachRig").GetComponent<Rig>().weight == 1f, 1f));
            Program.Run(0.2f);
            // The reach target, moved by the wrist-to-grip offset, should put the grip on the
            // focused card in the fan, to within 0.06.
            Near(ViewOf(focused, MyFan, 0.2f).position, target.position + arm.GripPoint - arm.Wrist.position, 0.06f);
            Assert.Equal(CardPointing.Of(0, State.Hand.Count), _feed.PointingOf(0));
        }

        [Fact]
        public void EmotesAndGameEventsFireTheFiguresTriggersOfBothSets()
        {
            // A bare figure carrying only an animator and the avatar, outside any room; Plays
            // checks that the named bool is set after each gesture.
            var figure = new GameObject("Figure");
            var animator = figure.AddComponent<Animator>();
            ISeatAvatar avatar = figure.AddComponent<AnimatorSeatAvatar>();
            void Plays(SeatGesture gesture, string trigger)
            {
                avatar.Play(gesture);
                Assert.True(animator.GetBool(Animator.StringToHash(trigger)), gesture + " → " + trigger);
            }
            var cards = new[] { new Card(Rank.Six, Suit.Clubs, new CardId(1)) };

            Plays(DurakAvatarMap.GestureOf(DurakEmote.Nose), "Nos");
            Plays(DurakAvatarMap.GestureOf(DurakEmote.Pistol), "Pistol");
            Plays(DurakAvatarMap.GestureOf(DurakEmote.MiddleFinger), "MiddleFinger");
            Plays(DurakAvatarMap.GestureOf(DurakEmote.MiddleFingerToAll), "MiddleFingerToAll");
            Plays(DurakAvatarMap.GestureOf(DurakEvent.Passed(1)), "Slam");
            Plays(DurakAvatarMap.GestureOf(DurakEvent.BeatOff(cards)), "Bito");
            // ActorOf gives back the seat passed in, 2, for a beat-off.
            Assert.Equal(2, DurakAvatarMap.ActorOf(DurakEvent.BeatOff(cards), 2));
            // The loser despairs (the Blackjack set's trigger), the others cheer (the Durak set's).
            Plays(DurakAvatarMap.GestureOf(DurakEvent.GameEnded(1)), "BigLose");
            Plays(DurakAvatarMap.ReactionOf(DurakEvent.GameEnded(1)), "Cheer");
            // Cheer is set while BigCheering stays off, so only one of the cheering triggers
            // fires.
            Assert.False(animator.GetBool(Animator.StringToHash("BigCheering")));
            Plays(SeatGesture.TapTable, "OneMoreCard");
            Plays(SeatGesture.WaveOff, "Avoid");
            // GameEnded(-1) and PickedUp get no gesture.
            Assert.Equal(SeatGesture.None, DurakAvatarMap.GestureOf(DurakEvent.GameEnded(-1)));
            Assert.Equal(SeatGesture.None, DurakAvatarMap.GestureOf(DurakEvent.PickedUp(0, cards)));
        }

        [Fact]
        public void TheQueueHoldsForEachCardMoveAndFacesTurnByTheEvent()
        {
            var cards = new[] { new Card(Rank.Six, Suit.Clubs, new CardId(1)) };
            // Draws, the four plays, and collections each have their own hold, and a pass holds
            // for zero.
            Assert.Equal(DurakPresentationQueue.DrawHold, DurakPresentationQueue.HoldOf(DurakEventType.CardDrawn));
            foreach (DurakEventType play in new[] { DurakEventType.Attacked, DurakEventType.Defended, DurakEventType.Transferred, DurakEventType.ThrownIn })
                Assert.Equal(DurakPresentationQueue.PlayHold, DurakPresentationQueue.HoldOf(play));
            Assert.Equal(DurakPresentationQueue.CollectHold, DurakPresentationQueue.HoldOf(DurakEventType.PickedUp));
            Assert.Equal(DurakPresentationQueue.CollectHold, DurakPresentationQueue.HoldOf(DurakEventType.BeatOff));
            Assert.Equal(0f, DurakPresentationQueue.HoldOf(DurakEventType.Passed));

            // GameEnded(-1) turns faces forward, a draw keeps the gaze, and a pickup turns faces
            // toward the taking seat.
            Assert.Equal(DurakGazeKind.Forward, DurakAvatarMap.GazeOf(DurakEvent.GameEnded(-1)).Kind);
            Assert.Equal(DurakGazeKind.Keep, DurakAvatarMap.GazeOf(DurakEvent.CardDrawn(0, cards[0])).Kind);
            DurakGaze taker = DurakAvatarMap.GazeOf(DurakEvent.PickedUp(1, cards));
            Assert.Equal((DurakGazeKind.Seat, 1), (taker.Kind, taker.Seat));
        }
    }
}
