using System;
using System.IO;
using ClubPlayer;
using FishNet.Managing;
using Platform.Net;
using Xunit;
using Player = UnityEngine.StandIn.Player;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Club.Tests
{
    /// <summary>A fresh world with the boot scene the start builds, and its own PlayerPrefs file.</summary>
    public abstract class WorldTest : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives every test instance a fresh preferences file.
        /// </summary>
        protected readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "club-tests-" + Guid.NewGuid().ToString("N"));

        protected WorldTest()
        {
            // The reset comes before the path is set.
            Player.Reset();
            Player.PlayerPrefsPath = PrefsPath;
        }

        protected NetworkManager Start(bool server = true)
        {
            // With server false, only the client side is started.
            NetworkManager manager = Boot.BuildScene(server);
            Program.Run(Program.SettleTime);
            return manager;
        }

        /// <summary>Runs one typed command as the start does and returns the screen.</summary>
        protected static string Do(string command)
        {
            Program.Execute(command);
            return Player.Screen;
        }

        public void Dispose()
        {
            Player.Reset();
            // File.Delete does nothing when the file was never written.
            File.Delete(PrefsPath);
        }
    }

    public sealed class StartTests : WorldTest
    {
        [Fact]
        public void ClientConnectsToTheServerOfThisProcessAndTheConnectPanelHides()
        {
            NetworkManager manager = Start();

            Assert.True(manager.IsServerStarted);
            Assert.True(manager.IsClientStarted);
            // The connect panel, which shows "Связь:", is hidden once the client has connected.
            Assert.DoesNotContain("Связь:", Player.Screen);
        }

        [Fact]
        public void WithoutServerTheConnectFailsBackToThePanel()
        {
            NetworkManager manager = Start(server: false);
            Assert.Contains("Связь: Udp", Player.Screen);
            Assert.Contains("Сервер:", Player.Screen);

            // With no server to reach, the attempt fails and the connect panel stays with its
            // button.
            string screen = Do("click Подключиться");

            Assert.False(manager.IsClientStarted);
            Assert.Contains("[2 Подключиться]", screen);
        }

        [Fact]
        public void RenameIsShownIntroducedToTheServerAndKeptAcrossRestarts()
        {
            NetworkManager manager = Start();
            var player = manager.GetComponent<LocalPlayer>();
            Assert.Contains("Ты играешь как " + player.Identity.Nickname, Player.Screen);
            // The server side knows the nickname under the client's id.
            Assert.True(player.TryGetNickname(manager.ClientManager.Connection.ClientId, out string introduced));
            Assert.Equal(player.Identity.Nickname, introduced);

            // Field 1 gets " Вася_2 ". The screen and the server both show the name trimmed.
            Do("type 1  Вася_2 ");
            string screen = Do("click Сменить");

            Assert.Contains("Ты играешь как Вася_2", screen);
            Assert.True(player.TryGetNickname(manager.ClientManager.Connection.ClientId, out introduced));
            Assert.Equal("Вася_2", introduced);

            // After a reset and a fresh start, the nickname is still read from the preferences.
            Player.Reset();
            Start();
            Assert.Contains("Ты играешь как Вася_2", Player.Screen);
        }

        [Theory]
        [InlineData(" ", "Имя пустое.")]
        [InlineData("a", "Слишком коротко, нужно хотя бы 2 символа.")]
        [InlineData("абвгдеёжзийклмнопр", "Слишком длинно, не больше 16 символов.")]
        [InlineData("a!b", "Разрешены буквы, цифры, пробел, дефис и подчёркивание.")]
        public void BadNicknamesAreRefusedWithTheirMessage(string name, string message)
        {
            // The names refused are a blank one, one character, 18 letters and one with "!". Each
            // refusal keeps the previous nickname.
            NetworkManager manager = Start();
            string before = manager.GetComponent<LocalPlayer>().Identity.Nickname;

            Do("type 1 " + name);
            string screen = Do("click Сменить");

            Assert.Contains(message, screen);
            Assert.Contains("Ты играешь как " + before, screen);
        }

        [Fact]
        public void ServerForgetsTheNicknameOfAClientThatWent()
        {
            NetworkManager manager = Start();
            int client = manager.ClientManager.Connection.ClientId;

            // Disconnecting the client makes the server drop the nickname stored for its id.
            manager.ClientManager.StopConnection();
            Program.Run(Program.SettleTime);

            Assert.False(manager.GetComponent<LocalPlayer>().TryGetNickname(client, out _));
        }

        [Fact]
        public void F3ShowsAndHidesTheFrameRate()
        {
            Start();
            Assert.DoesNotContain("fps", Player.Screen);

            // Each F3 press toggles the display.
            Assert.Contains("fps", Do("key F3"));
            Assert.DoesNotContain("fps", Do("key F3"));
        }
    }
}
