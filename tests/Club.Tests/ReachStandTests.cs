using System.Collections.Generic;
using System.Linq;
using ClubPlayer;
using Durak.View.Table;
using Platform.View.Cards;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    public sealed class ReachStandTests : WorldTest
    {
        /// <summary>
        /// DurakCardLayout positions are compared exactly with card positions, so this height has
        /// to match the sandbox table.
        /// </summary>
        private const float TableHeight = 0.75f;

        private static GameObject Root(string name) =>
            SceneManager.GetActiveScene().GetRootGameObjects().First(root => root.name == name);

        /// <summary>
        /// Bone paths are relative to UpperChest. If a path is wrong, Find returns null and reading
        /// its position throws.
        /// </summary>
        private static Transform Bone(string path) => Root("Figure").transform.Find("Hips/Spine/Chest/UpperChest/" + path);

        private static CardView[] Cards => Root("CardPool").GetComponentsInChildren<CardView>();

        /// <summary>The cards in the left hand, in the order they are dealt.</summary>
        private static List<CardView> Hand =>
            Cards.Where(card => Vector3.Distance(card.transform.position, Bone("Shoulder_L/Hand_L").position) < 0.3f).ToList();

        /// <summary>The hand card on top of the fan: each card lies over the one on its left.</summary>
        private static CardView TopOfHand => Hand.OrderBy(card => OnScreen(card).x).Last();

        private static CardView DeckTop =>
            Cards.OrderBy(card => Vector3.Distance(card.transform.position, DurakCardLayout.DeckCard(7, TableHeight).position)).First();

        /// <summary>
        /// Single throws if the screen has no status line or more than one.
        /// </summary>
        private static string Status => Player.Screen.Split('\n').Single(line => line.StartsWith("Клип "));

        private static void Open()
        {
            SandboxScene.Build();
            Program.Run(Program.SettleTime);
        }

        private static Vector3 OnScreen(CardView card) => Camera.main.WorldToScreenPoint(card.transform.position);

        /// <summary>
        /// Hover only moves the pointer, while Click presses at the same screen point.
        /// </summary>
        private static void Hover(CardView card, float seconds)
        {
            Player.Point(OnScreen(card).x, OnScreen(card).y);
            Program.Run(seconds);
        }

        private static void Click(CardView card, float seconds)
        {
            Player.Mouse(OnScreen(card).x, OnScreen(card).y);
            Program.Run(seconds);
        }

        [Fact]
        public void TheViewButtonsMoveTheMainCameraAndTheInsetOne()
        {
            Open();
            Transform main = Camera.main.transform;
            Transform inset = Root("Inset Camera").transform;
            Vector3 eyes = Bone("Head/Eyes").position;
            // The main camera starts at the eye bone, and the inset camera starts to the side.
            Assert.Equal(eyes, main.position);
            Assert.True(inset.position.x > 1f);

            Do("click Сбоку");
            Assert.True(main.position.x > 1f);
            Do("click Лицо");
            // The face view puts the camera 0.45 in front of the eyes along +z, looking back
            // toward -z at the face.
            Assert.True(eyes + new Vector3(0f, 0f, 0.45f) == main.position);
            Assert.True(-Vector3.forward == main.forward);
            Do("click Глаза");
            Assert.Equal(eyes, main.position);

            Do("click Напротив");
            Assert.True(inset.position.z > 1f);
            Do("click Выкл");
            Assert.False(inset.gameObject.activeSelf);
            // Turning the inset off shows the side view as button 4, and clicking it brings the
            // inset back at its side position.
            Assert.Contains("[4 Сбоку]", Player.Screen);
            Do("click 4");
            Assert.True(inset.gameObject.activeSelf);
            Assert.True(inset.position.x > 1f);
        }

        [Fact]
        public void TheSliderAndThePresetsSetTheTimeScale()
        {
            Open();
            Assert.Contains("<7 0.869 of 0..1>", Player.Screen);

            Do("set 7 1");
            // The top of the slider gives a time scale of 2, checked to three decimals.
            Assert.Equal(2f, Time.timeScale, 3);
            Do("click ×0.1");
            Assert.Equal(0.1f, Time.timeScale);
            Assert.Contains("Скорость времени: ×0.1", Player.Screen);
        }

        [Fact]
        public void HoveringAHandCardAimsTheArmAndAClickThrowsItOntoTheTable()
        {
            Open();
            CardView card = TopOfHand;
            Vector3 wrist = Bone("Shoulder_R/Elbow_R/Wrist_R").position;
            // The grip point is the midpoint between the index and thumb tips, measured before the
            // hover moves the arm.
            Vector3 grip = (Bone("Shoulder_R/Elbow_R/Wrist_R/Index_R/IndexTip_R").position + Bone("Shoulder_R/Elbow_R/Wrist_R/Thumb_R/ThumbTip_R").position) / 2f;

            Hover(card, 0.5f);

            // The play clip (1.2 s) waits at its hover time while the IK brings the fingers to the card.
            Assert.StartsWith("Клип 0.30 / 1.20 с, ошибка хвата ", Status);
            // The reach target is where the wrist must go for the grip point to meet the card. It
            // equals the card position plus the wrist-to-grip offset, within 5 mm.
            Assert.True(Vector3.Distance(card.transform.position + wrist - grip, Root("Figure").transform.Find("RightReachTarget").position) < 0.005f);

            Click(card, 2f);

            // The thrown card lands exactly on the layout's defence position, and the hand drops
            // from 6 cards to 5.
            Assert.True(DurakCardLayout.PairDefense(0, 3, TableHeight).position == card.transform.position);
            Assert.Equal(5, Hand.Count);
        }

        [Fact]
        public void HoveringTheDeckLeansTowardItAndAClickTakesTheTopCardIntoTheHand()
        {
            Open();
            CardView top = DeckTop;

            Hover(top, 0.6f);

            // The deck clip is 1.5 s long and waits at 0.45. The lean is checked to be non-zero.
            Assert.StartsWith("Клип 0.45 / 1.50 с, ошибка хвата ", Status);
            Assert.DoesNotContain("наклон 0.0°", Status);

            Click(top, 3f);

            // The taken card joins the six in hand, and a different card becomes the deck top.
            Assert.Equal(7, Hand.Count);
            Assert.Contains(top, Hand);
            Assert.NotEqual(top, DeckTop);
        }

        [Fact]
        public void WithThePureClipAClickPlaysTheWholeClipAndLeavesTheCard()
        {
            Open();
            Assert.Contains("[13    Чистый клип: клик играет бросок как есть]", Player.Screen);
            Do("click 13");
            // Button 13 toggles the pure-clip option, and its mark shows as "x".
            Assert.Contains("[13 x  Чистый клип: клик играет бросок как есть]", Player.Screen);
            CardView card = TopOfHand;
            Vector3 held = card.transform.position;

            Click(card, 0.9f);

            // The clip runs on past the hover time from the frame after the click.
            Assert.StartsWith("Клип 0.87 / 1.20 с", Status);
            Program.Run(1f);
            // In the pure clip the card is not carried along: it stays where it was held, and the
            // hand keeps all six cards.
            Assert.Equal(held, card.transform.position);
            Assert.Equal(6, Hand.Count);
        }

        [Fact]
        public void ResetDealsAgainAndBlinkClosesTheEyes()
        {
            Open();
            Click(TopOfHand, 2f);
            Click(DeckTop, 3f);

            Do("click Сброс");

            Assert.Equal(6, Hand.Count);
            // The reset takes 17 cards from the pool, six of them for the fresh hand. No card is
            // left on the defence position.
            Assert.Equal(3 + 8 + 6, Root("CardPool").GetComponent<CardPool>().TakenCount);
            Assert.DoesNotContain(Cards, card => card.transform.position == DurakCardLayout.PairDefense(0, 3, TableHeight).position);

            // A blink of its own may be under way; once one ends, the next waits at least 2 s.
            Transform lid = Bone("Head/UpperLid_L");
            Player.Click("Моргнуть");
            // The first blink and the settle time let any blink that is running end, so the
            // recorded lid position is the open one.
            Program.Run(Program.SettleTime);
            Vector3 open = lid.localPosition;
            Player.Click("Моргнуть");
            // Two frames are enough for the lid to leave its open position.
            Program.Run(2 * Program.FrameTime);
            Assert.NotEqual(open, lid.localPosition);
            Program.Run(Program.SettleTime);
            Assert.Equal(open, lid.localPosition);
        }
    }
}
