/*
 * Flags naming the card plays a seat may make, which combine as bits, next to the plain list of
 * decision kinds.
 */
using System;
using Durak.Core.Bouts;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Core.Game
{
    [Flags]
    public enum CardPlay : byte
    {
        None = 0,
        Attack = 1 << 0,
        Defend = 1 << 1,
        Transfer = 1 << 2,
        ThrowIn = 1 << 3,
    }

    public enum DecisionKind
    {
        /// <summary>
        /// Take and Pass have no matching CardPlay bit.
        /// </summary>
        Attack,
        Defend,
        Transfer,
        Take,
        ThrowIn,
        Pass,
    }
}
