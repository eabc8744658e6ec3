/*
 * Rooms and seats of Platform.Core: codes, invite links and room rules read back what they write
 * and refuse bad input; the lobby flow ends an unanswered request; the seat registry seats players
 * among bots.
 */
using System.Collections.Generic;
using Platform.Cards;
using Platform.Core.Rooms;
using Platform.Core.Seats;
using Xunit;

namespace Club.Tests
{
    public class RoomsCoreTests
    {
        /// <summary>
        /// The code comes from a fixed seed and is shared by all the tests in this class.
        /// </summary>
        static readonly RoomCode Code = RoomCode.NewCode(new SeededRandom(7));

        // ----- RoomCode -----

        [Fact]
        public void RoomCodeReadsBothFormsTrimmedAnyCase()
        {
            Assert.True(Code.Exists);
            // The plain form of a code has six characters.
            Assert.Equal(6, Code.ToPlainString().Length);
            // Both the display form and the plain form, lower-cased and padded with spaces, read
            // back to the same code.
            foreach (string text in new[] { Code.ToString(), " " + Code.ToPlainString().ToLowerInvariant() + " " })
            {
                Assert.True(RoomCode.TryParse(text, out RoomCode read));
                Assert.Equal(Code, read);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("ABC12")]
        [InlineData("AB-C123")]
        [InlineData("ABC!23")]
        public void RoomCodeRefusesBadText(string text)
        {
            // The bad inputs are null, five characters, a dash in the wrong place and punctuation.
            Assert.False(RoomCode.TryParse(text, out RoomCode read));
            Assert.False(read.Exists);
            // A refused read leaves a default code that does not exist and prints as an empty
            // string.
            Assert.Equal(string.Empty, read.ToString());
        }

        // ----- InviteLink -----

        [Theory]
        [InlineData("https://club.example/play", "https://club.example/play?room={0}")]
        [InlineData("https://club.example/play?lang=ru", "https://club.example/play?lang=ru&room={0}")]
        [InlineData("https://club.example/play?room=OLD000&lang=ru", "https://club.example/play?room={0}&lang=ru")]
        public void InviteLinkPutsCodeInAddressAndReadsItBack(string page, string expected)
        {
            // Without a query, the code becomes the query. With a query, it is appended with "&".
            // An existing room value is replaced in place, and the other parameters keep their
            // order.
            string link = InviteLink.Build(page, Code);

            Assert.Equal(string.Format(expected, Code.ToPlainString()), link);
            Assert.True(InviteLink.TryRead(link, out RoomCode read));
            Assert.Equal(Code, read);
            // TryReadCodeOrLink accepts both a whole link and a bare code.
            Assert.True(InviteLink.TryReadCodeOrLink(link, out read));
            Assert.Equal(Code, read);
            Assert.True(InviteLink.TryReadCodeOrLink(Code.ToString(), out read));
            Assert.Equal(Code, read);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("https://club.example/play?lang=ru")]
        [InlineData("https://club.example/play?room=AB")]
        public void InviteLinkWithoutGoodCodeIsRefused(string text)
        {
            // The refused inputs are null, a link without a room parameter and a room value too
            // short for a code.
            Assert.False(InviteLink.TryRead(text, out _));
            Assert.False(InviteLink.TryReadCodeOrLink(text, out _));
        }

        // ----- GameOptions -----

        [Fact]
        public void GameOptionsRoundTripAndReadByKey()
        {
            var options = new GameOptions(new Dictionary<string, string> { ["deck"] = "36", ["transfer"] = "on" });

            // Pairs are written as key=value and joined with ";".
            Assert.Equal("deck=36;transfer=on", options.ToString());
            Assert.True(GameOptions.TryParse(options.ToString(), out GameOptions read, out string why));
            Assert.Null(why);
            Assert.Equal(options.ToString(), read.ToString());
            Assert.True(read.TryGet("transfer", out string value));
            Assert.Equal("on", value);
            Assert.False(read.TryGet("trump", out _));

            // Null text parses successfully as empty options.
            Assert.True(GameOptions.TryParse(null, out read, out _));
            Assert.True(read.IsEmpty);
            Assert.Equal(string.Empty, GameOptions.Empty.ToString());
        }

        [Theory]
        [InlineData("deck")]
        [InlineData("=36")]
        [InlineData("deck=3=6")]
        [InlineData("deck=36;deck=52")]
        public void GameOptionsRefuseBadText(string text)
        {
            // Refused inputs are a key with no value, an empty key, two "=" signs and a repeated
            // key. Each gives a reason and leaves the options empty.
            Assert.False(GameOptions.TryParse(text, out GameOptions read, out string why));
            Assert.NotEmpty(why);
            Assert.True(read.IsEmpty);
        }

        // ----- LobbyFlow -----

        [Fact]
        public void UnansweredRequestEndsInNoAnswer()
        {
            var flow = new LobbyFlow();

            Assert.True(flow.Ask());
            // A second Ask is refused while a request is pending.
            Assert.False(flow.Ask());
            flow.Tick(1f);
            Assert.Equal(LobbyState.Waiting, flow.State);
            // One second still counts as waiting, but 61 s in total ends the wait with NoAnswer.
            flow.Tick(60f);
            Assert.Equal(LobbyState.Idle, flow.State);
            Assert.Equal(RoomProblem.NoAnswer, flow.Problem);

            // A new request keeps the old problem until an answer comes.
            Assert.True(flow.Ask());
            Assert.Equal(RoomProblem.NoAnswer, flow.Problem);
            // Entering a room clears the problem.
            flow.EnterRoom(Code);
            Assert.Equal(LobbyState.InRoom, flow.State);
            Assert.Equal(RoomProblem.None, flow.Problem);
        }

        [Fact]
        public void RefusalLeavesPlayerInHisRoom()
        {
            var flow = new LobbyFlow();
            flow.EnterRoom(Code);

            flow.Ask();
            // A refusal while in a room keeps both the room and the InRoom state, and only records
            // the problem.
            flow.Refuse(RoomProblem.NoSuchRoom);
            Assert.Equal(LobbyState.InRoom, flow.State);
            Assert.Equal(Code, flow.Room);
            Assert.Equal(RoomProblem.NoSuchRoom, flow.Problem);

            // Entering a default code, which does not exist, takes the flow back to Idle.
            flow.EnterRoom(default);
            Assert.Equal(LobbyState.Idle, flow.State);
        }

        // ----- SeatRegistry -----

        [Fact]
        public void PlayersTakeBotSeatsAndLeaversGoToBots()
        {
            var seats = new SeatRegistry(4);
            // Bots fill the seats from index 0.
            seats.FillEmptySeatsWithBots(2);
            Assert.Equal(new[] { SeatOccupancy.Bot, SeatOccupancy.Bot, SeatOccupancy.Empty, SeatOccupancy.Empty }, Occupancy(seats));

            Assert.True(seats.TrySitDown(1, 7));
            // A player may take a bot's seat or an empty seat. Client id 0 is a valid id.
            Assert.True(seats.TrySitDown(3, 0));
            Assert.Equal(7, seats.GetOwner(1));

            Assert.True(seats.TryStandUp(7, out int seat));
            Assert.Equal(1, seat);
            Assert.Equal(-1, seats.GetOwner(1));
            // The 2 is a total number of bots, not a number to add. Whatever state standing up
            // left seat 1 in, the result leaves seat 2 empty and seat 3 with its player.
            seats.FillEmptySeatsWithBots(2);
            Assert.Equal(new[] { SeatOccupancy.Bot, SeatOccupancy.Bot, SeatOccupancy.Empty, SeatOccupancy.Player }, Occupancy(seats));

            // Replacing returns the freed seat. A second call for a client without a seat returns
            // -1.
            Assert.Equal(3, seats.ReplacePlayerWithBot(0));
            Assert.Equal(SeatOccupancy.Bot, seats.GetOccupancy(3));
            Assert.Equal(-1, seats.GetOwner(3));
            Assert.Equal(-1, seats.ReplacePlayerWithBot(0));
            Assert.False(seats.TryStandUp(0, out _));
        }

        [Theory]
        [InlineData(-1, 9)]
        [InlineData(3, 9)]
        [InlineData(0, 9)] // seat taken by a player
        [InlineData(2, 5)] // client already seated
        public void SitDownRefusals(int seat, int clientId)
        {
            // Client 5 sits at seat 0 before each case, and no refused request may change the
            // seats.
            var seats = new SeatRegistry(3);
            seats.TrySitDown(0, 5);

            Assert.False(seats.TrySitDown(seat, clientId));
            Assert.Equal(new[] { SeatOccupancy.Player, SeatOccupancy.Empty, SeatOccupancy.Empty }, Occupancy(seats));
        }

        /// <summary>
        /// Occupancy reads each seat in order, so the whole table can be compared as one array.
        /// </summary>
        static SeatOccupancy[] Occupancy(SeatRegistry seats)
        {
            var all = new SeatOccupancy[seats.SeatCount];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = seats.GetOccupancy(i);
            }

            return all;
        }
    }
}
