/*
 * Turns the attacker, the defender and the list of active seats into the ordered seats allowed to
 * add cards. Seats are taken by their position in the list, wrapping round at the end. Both seats
 * are looked up first, so either one missing from the list throws in every mode.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Rules;

namespace Durak.Core.Bouts
{
    /// <summary>
    /// The order of throwing-in, independent of card counts.
    /// </summary>
    public static class ThrowInOrder
    {
        public static List<int> Build(int attacker, int defender, IReadOnlyList<int> activeSeats, ThrowInMode mode)
        {
            int defenderIndex = IndexOf(activeSeats, defender);
            int attackerIndex = IndexOf(activeSeats, attacker);
            if (mode == ThrowInMode.Neighbors)
            {
                return Neighbors(activeSeats, defenderIndex);
            }
            // Everyone mode starts at the attacker and goes once round the list, skipping the
            // defender. Example: seats [0,1,2,3] with attacker 2 and defender 3 gives 2, 0, 1.
            var order = new List<int>(activeSeats.Count - 1);
            for (int offset = 0; offset < activeSeats.Count; offset++)
            {
                int seat = activeSeats[(attackerIndex + offset) % activeSeats.Count];
                if (seat != defender)
                {
                    order.Add(seat);
                }
            }
            return order;
        }

        private static List<int> Neighbors(IReadOnlyList<int> activeSeats, int defenderIndex)
        {
            int count = activeSeats.Count;
            // Adding count before the modulo keeps the index non-negative when the defender is
            // first in the list. Example: [0,1,2,3] with defender 0 gives 3, then 1.
            int neighborBefore = activeSeats[(defenderIndex - 1 + count) % count];
            int neighborAfter = activeSeats[(defenderIndex + 1) % count];
            var order = new List<int> { neighborBefore };
            // With two active seats, both neighbours are the same seat, which is listed once.
            if (neighborAfter != neighborBefore)
            {
                order.Add(neighborAfter);
            }
            return order;
        }

        private static int IndexOf(IReadOnlyList<int> activeSeats, int seat)
        {
            for (int index = 0; index < activeSeats.Count; index++)
            {
                if (activeSeats[index] == seat)
                {
                    return index;
                }
            }
            throw new ArgumentException($"Место {seat} не среди игроков партии.", nameof(seat));
        }
    }
}
