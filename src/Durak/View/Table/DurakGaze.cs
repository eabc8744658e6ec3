/*
 * Describes where the camera should look as one small value: a kind, plus a seat only when the
 * kind points at an opponent.
 */
namespace Durak.View.Table
{
    /// <summary>
    /// Where the presentation turns the camera, carried as a value of this type rather than
    /// string tags.
    /// </summary>
    public readonly struct DurakGaze
    {
        /// <summary>
        /// The constructor is private, so the only values are the four factories below, and kinds
        /// other than Seat always carry -1 as Seat.
        /// </summary>
        private DurakGaze(DurakGazeKind kind, int seat)
        {
            Kind = kind;
            Seat = seat;
        }

        /// <summary>
        /// A default(DurakGaze) carries Seat 0 rather than -1, unlike every factory value that is
        /// not a seat.
        /// </summary>
        public DurakGazeKind Kind { get; }

        /// <summary>The seat looked at for <see cref="DurakGazeKind.Seat"/>; -1 elsewhere.</summary>
        public int Seat { get; }

        /// <summary>Nothing turns.</summary>
        public static DurakGaze Keep => new DurakGaze(DurakGazeKind.Keep, -1);

        /// <summary>The middle of the table.</summary>
        public static DurakGaze TableCenter => new DurakGaze(DurakGazeKind.TableCenter, -1);

        /// <summary>Straight ahead, along the player's own sight line.</summary>
        public static DurakGaze Forward => new DurakGaze(DurakGazeKind.Forward, -1);

        /// <summary>At the opponent sitting at <paramref name="seat"/>.</summary>
        public static DurakGaze AtSeat(int seat) => new DurakGaze(DurakGazeKind.Seat, seat);
    }
}
