/*
 * Starts the world, loads the club scene, and checks what it does: scene activation, hidden
 * preview objects, camera view points, fly controls and the table spot. Club finds a root object
 * of the loaded "Club" scene by name. CameraPose takes a snapshot of the main camera, so a test
 * can compare the pose before a view point is entered with the pose after it is left. Most tests
 * go through StartClub. The preview test instead registers the club scene and loads it alone, with
 * no boot scene under it.
 */
using System.Linq;
using ClubPlayer;
using FishNet.Managing;
using Platform.View;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    public sealed class ClubSceneTests : WorldTest
    {
        private NetworkManager StartClub() => Start();

        /// <summary>
        /// First throws when no root object has that name, so a renamed object fails the test at
        /// this lookup rather than at a later assertion.
        /// </summary>
        private static GameObject Club(string name) =>
            SceneManager.GetSceneByName("Club").GetRootGameObjects().First(root => root.name == name);

        /// <summary>
        /// Pose, Vector3 and Quaternion are value types, so a captured pose keeps its numbers while
        /// the camera moves on.
        /// </summary>
        private static Pose CameraPose => new Pose(Camera.main.transform.position, Camera.main.transform.rotation);

        [Fact]
        public void TheClubLoadsOverTheBootSceneAndBecomesActive()
        {
            StartClub();

            Assert.Equal("Club", SceneManager.GetActiveScene().name);
            Assert.Contains("Осмотреться: 1–3, 0 — назад, правая кнопка мыши — повернуть камеру.", Player.Screen);
            // Preview-only objects hide, so the boot scene's camera stays the main one.
            Assert.False(Club("Preview Camera").activeSelf);
            Assert.False(Club("TableSpot").transform.Find("Preview Table").gameObject.activeSelf);
            Assert.Equal("Main Camera", Camera.main.name);
            // The four expected modes pair by position with the four names: Floor and Bar cast
            // shadows, Walls and Lamps do not.
            Assert.Equal(new[] { ShadowCastingMode.On, ShadowCastingMode.Off, ShadowCastingMode.Off, ShadowCastingMode.On },
                new[] { "Floor", "Walls", "Lamps", "Bar" }.Select(name => Club(name).GetComponent<Renderer>().shadowCastingMode));
        }

        [Fact]
        public void OpenedOnItsOwnTheClubKeepsItsPreview()
        {
            ClubScene.Register();
            // LoadSceneMode.Single unloads the scenes already open, so the club stands alone and
            // its preview camera remains Camera.main.
            SceneManager.LoadSceneAsync("Club", LoadSceneMode.Single);
            Program.Run(Program.SettleTime);

            Assert.True(Club("Preview Camera").activeSelf);
            Assert.Equal("Preview Camera", Camera.main.name);
        }

        [Fact]
        public void DigitKeysEnterTheViewPointsTheMouseLooksAroundAndZeroOrEscapeLeave()
        {
            StartClub();
            Pose free = CameraPose;
            Transform bar = Club("Viewpoints").transform.Find("Bar");

            Do("key Digit2");
            Assert.Equal(bar.position, Camera.main.transform.position);
            // Quaternion's == allows a small tolerance, which is why it is used through
            // Assert.True rather than Assert.Equal on exact components.
            Assert.True(bar.rotation == Camera.main.transform.rotation);

            Player.Drag(100f, 0f);
            Program.Run(Program.FrameTime);
            Assert.Equal(bar.position, Camera.main.transform.position);
            // A horizontal drag of 100 keeps the camera at the view point and turns its yaw by 15
            // degrees, compared to two decimal places.
            Assert.Equal(bar.rotation.eulerAngles.y + 15f, Camera.main.transform.rotation.eulerAngles.y, 2);

            // Digit0 leaves the point and gives back the free pose captured before Digit2. Digit3
            // moves the camera away again, so that Escape is checked as a second way out.
            Do("key Digit0");
            Assert.Equal(free.position, Camera.main.transform.position);
            Do("key Digit3");
            Assert.NotEqual(free.position, Camera.main.transform.position);
            Do("key Escape");
            Assert.Equal(free.position, Camera.main.transform.position);
            Assert.True(free.rotation == Camera.main.transform.rotation);
        }

        [Fact]
        public void ALobbyRequestEndsTheTour()
        {
            NetworkManager manager = StartClub();
            Pose free = CameraPose;
            // The tuple holds the camera's own field of view and near clip from before any view
            // point, so they can be compared once the point is left.
            var optics = (Camera.main.fieldOfView, Camera.main.nearClipPlane);
            Do("key Digit1");

            Do("click Создать комнату");

            Assert.Equal(free.position, Camera.main.transform.position);
            Assert.Contains("Ты в комнате", Player.Screen);

            // A room whose scene unloads under a view point (the connection lost) gives the camera
            // its pose back; leaving the point then restores the camera's own optics too.
            Do("key Digit1");
            manager.ClientManager.StopConnection();
            // SettleTime lets the room scene finish unloading before Digit0 is pressed.
            Program.Run(Program.SettleTime);
            Do("key Digit0");
            Assert.Equal(free.position, Camera.main.transform.position);
            Assert.Equal(optics, (Camera.main.fieldOfView, Camera.main.nearClipPlane));
        }

        [Fact]
        public void TheFlyCameraMovesWithTheKeysFasterWithShiftAndTheWheelSetsItsSpeed()
        {
            StartClub();
            Transform camera = Camera.main.transform;

            // Fly presses the keys, runs exactly one frame and returns the displacement, so each
            // call measures one frame of movement from wherever the camera stands.
            Vector3 Fly(params Key[] keys)
            {
                Vector3 before = camera.position;
                foreach (Key key in keys)
                    Player.Key(key);
                Program.Run(Program.FrameTime);
                return camera.position - before;
            }

            // 2 m/s for one frame of 1/30 s.
            const float step = 2f / 30f;
            // Vector3's == compares within a small tolerance, so these products match despite
            // float rounding.
            Assert.True(Fly(Key.W) == camera.forward * step);
            Assert.True(Fly(Key.S) == camera.forward * -step);
            Assert.True(Fly(Key.D) == camera.right * step);
            Assert.True(Fly(Key.A) == camera.right * -step);
            Assert.True(Fly(Key.E) == Vector3.up * step);
            Assert.True(Fly(Key.Q) == Vector3.up * -step);
            // Shift triples the speed: 3 × 2/30 = 0.2 m in the frame.
            Assert.True(Fly(Key.LeftShift, Key.W) == camera.forward * (3f * step));

            // One wheel step raises the base speed by a factor of 1.2, so W now moves 1.2 × 2/30 =
            // 0.08 m per frame.
            Player.Scroll(1f);
            Program.Run(Program.FrameTime);
            Assert.True(Fly(Key.W) == camera.forward * (1.2f * step));
        }

        [Fact]
        public void WhatFollowsTheTableSpotStandsOnTheClubsSpot()
        {
            // A table placed at its pose relative to the spot, in the boot scene before the club loads.
            var table = new GameObject("Table");
            // The table starts one metre along +z from the world origin. That offset is what the
            // follower must keep relative to the spot.
            table.transform.SetPositionAndRotation(new Vector3(0f, 0f, 1f), Quaternion.identity);
            table.AddComponent<TableSpotFollower>();
            int moves = 0;
            // Counting Moved shows the follower moves the table exactly once when the club
            // arrives.
            table.GetComponent<TableSpotFollower>().Moved += () => moves++;

            StartClub();

            Transform spot = Club("TableSpot").transform;
            // The expected position rotates the offset (0, 0, 1) by the spot's rotation and adds
            // the spot's position, so the table keeps its pose in the spot's frame.
            Assert.True(spot.position + spot.rotation * new Vector3(0f, 0f, 1f) == table.transform.position);
            Assert.True(spot.rotation == table.transform.rotation);
            Assert.Equal(1, moves);
        }
    }
}
