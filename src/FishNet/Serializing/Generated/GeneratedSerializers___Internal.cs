/*
 * Registers FishNet read and write functions for RoundEvent and PlayerAction when the runtime
 * loads. RoundEvent goes through RoundEventSerializer's own methods, and PlayerAction travels as
 * the 32-bit integer of its enum value.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace FishNet.Serializing.Generated
{
    public static partial class GeneratedWriters___Internal
    {

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce() {
            FishNet.Serializing.GenericWriter<Blackjack.Core.Round.RoundEvent>.SetWrite(Blackjack.Net.Round.RoundEventSerializer.WriteRoundEvent);
            FishNet.Serializing.GenericWriter<Blackjack.Core.Round.PlayerAction>.SetWrite(WritePlayerAction);
        }

        public static void WritePlayerAction(this Writer writer, Blackjack.Core.Round.PlayerAction value)
        {
            // The reader must use the same width: ReadPlayerAction reads an Int32 back.
            writer.WriteInt32((int)value);
        }

    }

    public static partial class GeneratedReaders___Internal
    {

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce() {
            FishNet.Serializing.GenericReader<Blackjack.Core.Round.RoundEvent>.SetRead(Blackjack.Net.Round.RoundEventSerializer.ReadRoundEvent);
            FishNet.Serializing.GenericReader<Blackjack.Core.Round.PlayerAction>.SetRead(ReadPlayerAction);
        }

        public static Blackjack.Core.Round.PlayerAction ReadPlayerAction(Reader reader)
        {
            // The cast has no range check, so an integer outside the enum's members yields an
            // undefined PlayerAction value.
            return (Blackjack.Core.Round.PlayerAction)reader.ReadInt32();
        }


    }
}
