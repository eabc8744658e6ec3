/*
 * Lists the seats allowed to throw in, in order. In Neighbors mode these are only the seats on
 * either side of the defender. Otherwise every active seat is listed, going round from the
 * attacker and leaving out the defender. Both seat lookups run before the mode branch, so an
 * unknown attacker or defender throws ArgumentException in either mode.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Rules;

namespace Durak.Core.Bouts
{
    public static class ThrowInOrder
    {
        /// Building an order of the seats throwing in this bout, starting with the attacker and skipping the defender.
        public static List<int> Build(
            int attacker, int defender, IReadOnlyList<int> activeSeats, ThrowInMode mode)
        {
            int defenderIndex = IndexOf(activeSeats, defender);
            int attackerIndex = IndexOf(activeSeats, attacker);

            if (mode == ThrowInMode.Neighbors)
                return Neighbors(activeSeats, defenderIndex);

            var order = new List<int>(activeSeats.Count - 1);
            for (int step = 0; step < activeSeats.Count; step++)
            {
                // For example, with seats [0,1,2,3], attacker 2 and defender 3, the order is 2, 0,
                // 1.
                int seat = activeSeats[(attackerIndex + step) % activeSeats.Count];
                if (seat != defender)
                    order.Add(seat);
            }
            return order;
        }

        private static List<int> Neighbors(IReadOnlyList<int> activeSeats, int defenderIndex)
        {
            int count = activeSeats.Count;
            // Adding count keeps the index non-negative when the defender is at index 0.
            int left = activeSeats[(defenderIndex - 1 + count) % count];
            int right = activeSeats[(defenderIndex + 1) % count];

            var order = new List<int> { left };
            // With only two active seats, left and right are the same seat, so it is listed once.
            if (right != left) order.Add(right);
            return order;
        }

        private static int IndexOf(IReadOnlyList<int> activeSeats, int seat)
        {
            for (int i = 0; i < activeSeats.Count; i++)
                if (activeSeats[i] == seat) return i;
            throw new ArgumentException($"Место {seat} не среди игроков партии.", nameof(seat));
        }
    }
}
