/*
 * Writes and reads a RoundEvent for FishNet as extension methods on its Writer and Reader. Enum
 * fields travel as single bytes and the three integers as Int32, and the card's rank, suit and id
 * follow only when HasCard is true.
 */
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using FishNet.Serializing;
using Platform.Cards;

namespace Blackjack.Net.Round
{
    // Core нельзя связывать с сериализацией FishNet напрямую, поэтому пакуем здесь,
    // в net-слое. Иначе Core пришлось бы ссылаться на FishNet.
    public static class RoundEventSerializer
    {
        public static void WriteRoundEvent(this Writer writer, RoundEvent value)
        {
            writer.WriteUInt8Unpacked((byte)value.Type);
            writer.WriteInt32(value.SeatIndex);
            writer.WriteInt32(value.HandIndex);
            writer.WriteInt32(value.Amount);
            writer.WriteUInt8Unpacked((byte)value.Action);
            writer.WriteUInt8Unpacked((byte)value.Outcome);
            writer.WriteBoolean(value.HasCard);
            // Without a card the payload ends here, so the reader has to check the same flag
            // before reading any card fields.
            if (!value.HasCard) return;
            writer.WriteUInt8Unpacked((byte)value.Card.Rank);
            writer.WriteUInt8Unpacked((byte)value.Card.Suit);
            writer.WriteInt32(value.Card.Id.Value);
        }

        public static RoundEvent ReadRoundEvent(this Reader reader)
        {
            // Reads must follow the write order above exactly; the constructor takes its arguments
            // in a different order, so the values are gathered into locals first.
            var type = (RoundEventType)reader.ReadUInt8Unpacked();
            int seatIndex = reader.ReadInt32();
            int handIndex = reader.ReadInt32();
            int amount = reader.ReadInt32();
            var action = (PlayerAction)reader.ReadUInt8Unpacked();
            var outcome = (HandOutcome)reader.ReadUInt8Unpacked();
            if (!reader.ReadBoolean())
                return new RoundEvent(type, seatIndex, handIndex, default, false, action, amount, outcome);

            var rank = (Rank)reader.ReadUInt8Unpacked();
            var suit = (Suit)reader.ReadUInt8Unpacked();
            var card = new Card(rank, suit, new CardId(reader.ReadInt32()));
            return new RoundEvent(type, seatIndex, handIndex, card, true, action, amount, outcome);
        }
    }
}
