using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using Platform.Core.Rooms;
using Platform.Core.Seats;
using Platform.Net;
using Platform.Net.Seats;
using UnityEngine;
using ClubPlayer;
using Xunit;
using Player = UnityEngine.StandIn.Player;

namespace Club.Tests
{
    public sealed class LobbyTests : WorldTest
    {
        private NetworkManager _manager;

        /// <summary>
        /// Registry searches the scene's roots on every read, so it always sees the live "Lobby"
        /// object. First throws if that root is missing.
        /// </summary>
        private RoomRegistry Registry => Root("Lobby").GetComponent<RoomRegistry>();
        private RoomHost Host => _manager.GetComponent<RoomHost>();
        /// <summary>
        /// Single throws unless the server has exactly one connection, which is the in-process
        /// client of these tests.
        /// </summary>
        private NetworkConnection Client => _manager.ServerManager.Clients.Values.Single();

        private GameObject Root(string name) =>
            _manager.gameObject.scene.GetRootGameObjects().First(root => root.name == name);

        private void StartClub() => _manager = Start();

        /// <summary>The code field and its button, below the list of open rooms (Blackjack chosen).</summary>
        private int CodeField => 8 + Registry.RoomCount;

        /// <summary>Opens a room on the server, as another player's request would.</summary>
        private RoomCode OpenRoom(string game, int seats, int bots)
        {
            // The room is opened directly on the host, so the local player is not put in it. The
            // test fails at once if the host refuses the settings, and the third out value, the
            // refusal, is dropped.
            Assert.True(Host.TryOpenRoom(new RoomSettings { Game = new GameId(game), SeatCount = seats, BotCount = bots, Options = GameOptions.Empty }, out RoomCode code, out _));
            return code;
        }

        /// <summary>
        /// Single needs the room scene to have exactly one root object, and that object carries the
        /// TableNetwork.
        /// </summary>
        private static TableNetwork TableOf(RoomCode code) =>
            UnityEngine.SceneManagement.SceneManager.GetSceneByName("Room " + code).GetRootGameObjects().Single().GetComponent<TableNetwork>();

        [Fact]
        public void CreatingARoomOpensItWithItsTableAndBots()
        {
            // A fresh start shows Blackjack chosen and no open rooms.
            StartClub();
            Assert.Contains("[4 x Блэкджек]", Player.Screen);
            Assert.Contains("Открытых комнат нет.", Player.Screen);

            Do("click Дурак");
            Do("click 52");
            Do("click Соседи");
            Do("set 13 4");
            Do("set 14 3");
            // The clicks choose Durak, a 52-card deck and the neighbours throw-in rule. The two
            // set commands are checked below against a seat count of 4 and three bot seats.
            string screen = Do("click Создать комнату");

            RoomCode code = Registry.CurrentRoom;
            Assert.Contains("Ты в комнате " + code, screen);
            RoomInfo room = Registry.GetRoom(0);
            // The clicks above do not set trump and transfer, yet they still appear in the options
            // string. PlayerCount is 1 for the creator, who is in the room but holds no seat.
            Assert.Equal((code.ToString(), "durak", 4, 1, "deck=Full52;trump=Single;throwin=Neighbors;transfer=true"),
                (room.Code, room.Game, room.SeatCount, room.PlayerCount, room.Options));
            TableNetwork table = TableOf(code);
            // Bots fill the seats from index 0 upward and leave the last seat empty for a player.
            Assert.Equal(new[] { SeatOccupancy.Bot, SeatOccupancy.Bot, SeatOccupancy.Bot, SeatOccupancy.Empty },
                Enumerable.Range(0, table.SeatCount).Select(table.GetOccupancy));
        }

        [Fact]
        public void CopyingGivesTheCodeOrTheInviteLinkAndLeavingClosesTheEmptyRoom()
        {
            StartClub();
            Do("click Создать комнату");
            RoomCode code = Registry.CurrentRoom;

            Do("click Скопировать код комнаты");
            Assert.Equal(code.ToString(), GUIUtility.systemCopyBuffer);
            Player.PageUrl = "https://club.test/play?lang=ru";
            Do("wait 2");
            Do("click Скопировать ссылку-приглашение");
            // The page address already has a query, so the invite adds room as a further parameter
            // with "&", using the plain form of the code.
            Assert.Equal("https://club.test/play?lang=ru&room=" + code.ToPlainString(), GUIUtility.systemCopyBuffer);

            string screen = Do("click Выйти из комнаты");

            // The creator was the room's only player and the room had no other players, so leaving
            // closes it. The registry lists no room, and the room's scene is gone.
            Assert.Contains("Открытых комнат нет.", screen);
            Assert.Equal(0, Registry.RoomCount);
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Room " + code).IsValid());
        }

        [Fact]
        public void TypedCodeOrLinkJoinsARoom()
        {
            StartClub();
            RoomCode first = OpenRoom("blackjack", 3, 1);
            RoomCode second = OpenRoom("blackjack", 3, 1);

            // The plain code is typed in lower case and is still accepted. CodeField is recomputed
            // from the current room count each time it is used.
            Do($"type {CodeField} " + first.ToPlainString().ToLowerInvariant());
            Assert.Contains("Ты в комнате " + first, Do($"click {CodeField + 1}"));

            Do("click Выйти из комнаты");
            // A link whose only query is room is accepted in the same field as a bare code.
            Do($"type {CodeField} https://club.test/?room=" + second.ToPlainString());
            Assert.Contains("Ты в комнате " + second, Do($"click {CodeField + 1}"));
        }

        [Fact]
        public void InviteInThePageAddressJoinsByItself()
        {
            StartClub();
            RoomCode code = OpenRoom("durak", 2, 1);
            // The page address holds an invite built the same way as the copy button's link.
            Player.PageUrl = InviteLink.Build("https://club.test/", code);
            // The joiner reads the page address when it wakes, as on a page opened from the link.
            Root("Lobby").AddComponent<Platform.View.InviteJoiner>();

            // The joiner has to act with no typed command or click, so only the settle time is run
            // here.
            Program.Run(Program.SettleTime);

            Assert.Contains("Ты в комнате " + code, Player.Screen);
        }

        [Fact]
        public void RefusalsShowTheirMessages()
        {
            StartClub();

            Do("type 8 abc");
            // "abc" is too short to parse as a code, so the client refuses it before any request
            // is sent.
            Assert.Contains("Код не разобрать. Шесть символов, буквы и цифры.", Do("click 9"));
            Do("type 8 ZZZ999");
            // "ZZZ999" parses as a code, but no room has it, so the refusal comes from the lookup.
            Assert.Contains("Комнаты с таким кодом нет.", Do("click 9"));
            // These requests bypass the form. Nine seats are refused as settings, and "poker" is
            // refused as an unknown game. Each refusal shows only after the settle time.
            Registry.AskToCreateRoom("durak", 9, 0, GameOptions.Empty);
            Program.Run(Program.SettleTime);
            Assert.Contains("Настройки комнаты не приняты.", Player.Screen);
            Registry.AskToCreateRoom("poker", 2, 0, GameOptions.Empty);
            Program.Run(Program.SettleTime);
            Assert.Contains("Такой игры нет.", Player.Screen);
        }

        [Fact]
        public void ARequestWithNoAnswerEndsInItsMessage()
        {
            StartClub();
            // A server that has no room host ignores every request.
            Registry.Set("_host", null);

            // The request shows a waiting message at once.
            Assert.Contains("Ждём сервер…", Do("click Создать комнату"));
            // Ten simulated seconds are enough for the unanswered request to time out.
            Program.Run(10f);

            Assert.Contains("Сервер не ответил. Проверь связь.", Player.Screen);
        }

        [Fact]
        public void SeatsAreTakenFromBotsAndHandedBackOnStandingLeavingAndDisconnecting()
        {
            StartClub();
            Do("set 6 3");
            Do("click Создать комнату");
            RoomCode code = Registry.CurrentRoom;
            TableNetwork table = TableOf(code);
            ISeatRequests seats = table;
            string nickname = _manager.GetComponent<LocalPlayer>().Identity.Nickname;

            // Seat requests go through the ISeatRequests interface of the table.
            seats.RequestSitDown(1);
            Program.Run(Program.SettleTime);
            Assert.Equal((1, SeatOccupancy.Player, nickname), (table.LocalSeatIndex, table.GetOccupancy(1), table.GetOccupantName(1)));

            seats.RequestStandUp();
            Program.Run(Program.SettleTime);
            // Standing up gives seat 1 back to a bot rather than leaving it empty, and
            // LocalSeatIndex returns to -1.
            Assert.Equal((-1, SeatOccupancy.Bot), (table.LocalSeatIndex, table.GetOccupancy(1)));

            RoomCode other = OpenRoom("blackjack", 2, 1);
            seats.RequestSitDown(1);
            Program.Run(Program.SettleTime);
            // The client id is read while the client is still connected, so the old table can be
            // searched for it after the move.
            int client = Client.ClientId;
            Registry.AskToJoinRoom(other.ToString());
            Program.Run(Program.SettleTime);
            // Joining another room frees the seat in the first room and hands it back to a bot.
            Assert.Equal((-1, SeatOccupancy.Bot), (table.FindSeatOfClient(client), table.GetOccupancy(1)));

            TableNetwork otherTable = TableOf(other);
            ((ISeatRequests)otherTable).RequestSitDown(1);
            Program.Run(Program.SettleTime);
            Assert.Equal(SeatOccupancy.Player, otherTable.GetOccupancy(1));
            _manager.ClientManager.StopConnection();
            Program.Run(Program.SettleTime);
            Assert.Equal(SeatOccupancy.Bot, otherTable.GetOccupancy(1));
            // Once the only client disconnects, its seat goes back to a bot and the host describes
            // no rooms.
            Assert.Empty(Host.Describe());
        }
    }
}
