/*
 * Registers FishNet read methods when the runtime loads, so that Durak decisions, events and seat
 * options are read by their Durak.Net.Table serializers and GamePhase is read by ReadGamePhase.
 * Each SetRead here pairs with a SetWrite for the same type in GeneratedWriters___Internal.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using FishNet.Broadcast;
using FishNet.Managing;
using FishNet.Connection;
using FishNet.Serializing;
using FishNet.Transporting;
using FishNet.Serializing.Helping;
using FishNet.Documenting;
using FishNet;
using FishNet.Managing.Logging;
using Durak.Core.Game;
using GameKit.Dependencies.Utilities.Types;
using FishNet.Broadcast.Helping;
namespace FishNet.Serializing.Generated
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0048")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE1006")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]

    public static partial class GeneratedReaders___Internal
    {
        /// <summary>
        /// Registers all GeneratedReaders methods and delegates.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeDurakOnce()
        {
            // Each read method must consume exactly the bytes that the matching write method
            // produces, in the same order. If one reads more or less, every later value in the
            // same message is read from the wrong place.
            GenericReader<Durak.Core.Game.DurakDecision>.SetRead(Durak.Net.Table.DurakDecisionSerializer.ReadDurakDecision);
            GenericReader<Durak.Core.Game.DurakEvent>.SetRead(Durak.Net.Table.DurakEventSerializer.ReadDurakEvent);
            GenericReader<Durak.Core.Game.DurakSeatOptions>.SetRead(Durak.Net.Table.DurakSeatOptionsSerializer.ReadDurakSeatOptions);
            // Unlike the three types above, GamePhase is read by the method in this class instead
            // of a Durak.Net serializer.
            GenericReader<Durak.Core.Game.GamePhase>.SetRead(ReadGamePhase);
        }
        /// <summary>
        /// Any Int32 is cast back, so a value from an unknown phase is not checked here.
        /// </summary>
        public static Durak.Core.Game.GamePhase ReadGamePhase(Reader reader)
        {
            // Must read exactly the Int32 that WriteGamePhase writes.
            return (Durak.Core.Game.GamePhase)reader.ReadInt32();
        }

    }
}
