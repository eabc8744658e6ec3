namespace Durak.View.Table
{
    using Durak.Core.Client;
    using Durak.Core.Game;
    using Platform.Core.Seats;

    /// <summary>
    /// Имя места для таблички и для списка: кто за местом сидит. Один способ говорить имя,
    /// чтобы список и табличка над столом не расходились.
    /// </summary>
    public static class DurakSeatNames
    {
        /// <summary>
        /// Есть ли кто-то за местом: место не свободно или у него на руках есть карты.
        /// </summary>
        public static bool IsAtTable(ITableSeating seating, DurakClientState state, int seat)
        {
            // A seat that has turned open but still holds cards still counts as taken, so its
            // figure and label stay until the hand is empty.
            return seating.GetOccupancy(seat) != SeatOccupancy.Empty
                || (state != null && state.HandCount(seat) > 0);
        }

        /// <summary>
        /// Имя сидящего: «бот», если место занимает не игрок; имя игрока, а без имени — «игрок».
        /// </summary>
        public static string Who(ITableSeating seating, int seat)
        {
            // Any seat that is not held by a player, open included, is named "бот".
            if (seating.GetOccupancy(seat) != SeatOccupancy.Player)
            {
                return "бот";
            }

            var name = seating.GetOccupantName(seat);
            return !string.IsNullOrEmpty(name) ? name : "игрок";
        }

        /// <summary>
        /// Имя для списка: у бота добавляется номер места, чтобы ботов можно было различить.
        /// </summary>
        public static string InList(ITableSeating seating, int seat)
        {
            if (seating.GetOccupancy(seat) != SeatOccupancy.Player)
            {
                // Seat numbers here are zero-based, e.g. "бот (место 0)".
                return "бот (место " + seat + ")";
            }

            return Who(seating, seat);
        }
    }
}
