/*
 * Builds the plain end-of-game text: a headline naming the loser, then, when anyone left before
 * the end, a line of numbered places in leaving order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Durak.Core.Game;

namespace Durak.View.Table
{
    /// <summary>
    /// What a settled game over the table says: who durak is and the finishing places, keyed by
    /// table position through a <c>Func</c>. Static and pure: no <c>GUI</c> state, no page markup,
    /// and nothing that needs Unity to build — <c>OnGUI</c> only draws the string.
    /// </summary>
    public static class DurakGameOverText
    {
        public static string Describe(int loser, IReadOnlyList<int> outOrder, int viewer, Func<int, string> nameOf)
        {
            var text = new StringBuilder(Headline(loser, viewer, nameOf));
            // Places count from 1. The first entry gets a new line and the list label, and later
            // ones get the separator. With outOrder [3, 0] and viewer 0, the tail reads the label,
            // "1. " and seat 3's name, then " · 2. " and the viewer's own word.
            for (var place = 0; place < outOrder.Count; place++)
                text.Append(place == 0 ? "\nВышли: " : " · ").Append(place + 1).Append(". ")
                    .Append(NameOf(outOrder[place], viewer, nameOf));
            return text.ToString();
        }

        private static string Headline(int loser, int viewer, Func<int, string> nameOf)
        {
            if (loser == -1) return "Ничья — дурака нет";
            if (loser != viewer) return "Дурак — " + nameOf(loser);
            return "Вы — дурак";
        }

        private static string NameOf(int seat, int viewer, Func<int, string> nameOf)
        {
            return seat == viewer ? "вы" : nameOf(seat);
        }
    }
}
