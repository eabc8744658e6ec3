/*
 * The wire form of what the Durak table sends: decisions (client → server), game events and a
 * seat's options (server → client). The generated serializer files register these methods. Cards
 * go as RoundEventSerializer writes them: rank, suit, id.
 */
using System.Collections.Generic;
using Durak.Core.Game;
using FishNet.Serializing;
using Platform.Cards;

namespace Durak.Net.Table
{
    // Core не ссылается на FishNet, поэтому упаковка живёт здесь, в сетевом слое.
    public static class DurakDecisionSerializer
    {
        /// <summary>
        /// Writes the decision kind as one byte, then the pair index, then the card list, and
        /// ReadDurakDecision reads the same three fields in this order.
        /// </summary>
        public static void WriteDurakDecision(this Writer writer, DurakDecision value)
        {
            writer.WriteUInt8Unpacked((byte)value.Kind);
            writer.WriteInt32(value.PairIndex);
            DurakEventSerializer.WriteCards(writer, value.Cards);
        }

        public static DurakDecision ReadDurakDecision(this Reader reader)
        {
            // Reads must follow the write order (kind, pair index, cards), even though the
            // constructor takes the cards before the pair index.
            var kind = (DecisionKind)reader.ReadUInt8Unpacked();
            int pairIndex = reader.ReadInt32();
            // ReadCards runs here, after the pair index is already read, so the stream is consumed
            // as kind, pair index, cards.
            return new DurakDecision(kind, DurakEventSerializer.ReadCards(reader), pairIndex);
        }
    }

    public static class DurakEventSerializer
    {
        /// <summary>
        /// An event goes out as type, seat, target, number, privacy flag and cards, and
        /// ReadDurakEvent reads them back in that order.
        /// </summary>
        public static void WriteDurakEvent(this Writer writer, DurakEvent value)
        {
            writer.WriteUInt8Unpacked((byte)value.Type);
            writer.WriteInt32(value.Seat);
            writer.WriteInt32(value.Target);
            writer.WriteInt32(value.Number);
            writer.WriteBoolean(value.IsPrivate);
            WriteCards(writer, value.Cards);
        }

        public static DurakEvent ReadDurakEvent(this Reader reader)
        {
            var type = (DurakEventType)reader.ReadUInt8Unpacked();
            int seat = reader.ReadInt32();
            int target = reader.ReadInt32();
            int number = reader.ReadInt32();
            bool isPrivate = reader.ReadBoolean();
            // The constructor takes the cards before the privacy flag, but on the wire the flag
            // comes first, so it is read into a local beforehand.
            return new DurakEvent(type, seat, target, number, ReadCards(reader), isPrivate);
        }

        /// <summary>
        /// A card list is its count followed by a rank byte, a suit byte and an id for each card.
        /// An empty list is just the count 0.
        /// </summary>
        public static void WriteCards(Writer writer, IReadOnlyList<Card> cards)
        {
            writer.WriteInt32(cards.Count);
            foreach (Card card in cards)
            {
                writer.WriteUInt8Unpacked((byte)card.Rank);
                writer.WriteUInt8Unpacked((byte)card.Suit);
                writer.WriteInt32(card.Id.Value);
            }
        }

        public static Card[] ReadCards(Reader reader)
        {
            // The array is sized from the count written first. For example, a count of 3 reads
            // three rank, suit and id triples.
            var cards = new Card[reader.ReadInt32()];
            for (int i = 0; i < cards.Length; i++)
            {
                var rank = (Rank)reader.ReadUInt8Unpacked();
                var suit = (Suit)reader.ReadUInt8Unpacked();
                cards[i] = new Card(rank, suit, new CardId(reader.ReadInt32()));
            }
            return cards;
        }
    }

    /// <summary>Ходы места (TargetRpc ReceiveOptions): флаги, затем карты с их видами хода.</summary>
    public static class DurakSeatOptionsSerializer
    {
        /// <summary>
        /// Seat options are the required flag, the phase, the take and pass flags, then the card
        /// count and one id-and-play pair for each card.
        /// </summary>
        public static void WriteDurakSeatOptions(this Writer writer, DurakSeatOptions value)
        {
            writer.WriteBoolean(value.IsRequired);
            writer.WriteUInt8Unpacked((byte)value.Phase);
            writer.WriteBoolean(value.CanTake);
            writer.WriteBoolean(value.CanPass);
            writer.WriteInt32(value.CardCount);
            for (int i = 0; i < value.CardCount; i++)
            {
                // Each card writes its id value and then its play kind as one byte, which AddCard
                // receives as a pair on the reading side.
                writer.WriteInt32(value.CardAt(i).Value);
                writer.WriteUInt8Unpacked((byte)value.PlayAt(i));
            }
        }

        public static DurakSeatOptions ReadDurakSeatOptions(this Reader reader)
        {
            var options = new DurakSeatOptions();
            bool isRequired = reader.ReadBoolean();
            var phase = (GamePhase)reader.ReadUInt8Unpacked();
            bool canTake = reader.ReadBoolean();
            bool canPass = reader.ReadBoolean();
            // The four header values go into Reset before the loop, so every AddCard call comes
            // after the flags and phase are set.
            options.Reset(isRequired, phase, canTake, canPass);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var card = new CardId(reader.ReadInt32());
                options.AddCard(card, (CardPlay)reader.ReadUInt8Unpacked());
            }
            return options;
        }
    }
}
