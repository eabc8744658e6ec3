/*
 * When Unity loads the runtime, InitializeDurakOnce binds writers for four Durak game types into
 * FishNet's GenericWriter. Three of the writers come from serializer classes in Durak.Net.Table,
 * and GamePhase is written here by WriteGamePhase.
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
using Durak.Core.Game;
using GameKit.Dependencies.Utilities.Types;
using FishNet.Broadcast.Helping;

namespace FishNet.Serializing.Generated
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0048")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE1006")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static partial class GeneratedWriters___Internal
    {
/// <summary>
        /// Registers all GeneratedWriters methods and delegates.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeDurakOnce()
        {
            GenericWriter<Durak.Core.Game.DurakDecision>.SetWrite(Durak.Net.Table.DurakDecisionSerializer.WriteDurakDecision);
            GenericWriter<Durak.Core.Game.DurakEvent>.SetWrite(Durak.Net.Table.DurakEventSerializer.WriteDurakEvent);
            GenericWriter<Durak.Core.Game.DurakSeatOptions>.SetWrite(Durak.Net.Table.DurakSeatOptionsSerializer.WriteDurakSeatOptions);
            // Passes the extension method as the writer for GamePhase.
            GenericWriter<Durak.Core.Game.GamePhase>.SetWrite(WriteGamePhase);
        }

        public static void WriteGamePhase(this Writer writer, Durak.Core.Game.GamePhase value)
        {
            // Sends the phase's numeric value as an Int32, so a reader must cast it back to
            // GamePhase, and renumbering the phases changes what is sent.
            writer.WriteInt32((int)value);
        }
    }
}
