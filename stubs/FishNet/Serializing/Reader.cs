/* Stand-in for the FishNet networking library: Reader, which reads back what Writer wrote.
 * Reading past the end throws EndOfStreamException. */
using System.IO;
using System.Text;

namespace FishNet.Serializing
{
    public class Reader
    {
        private readonly MemoryStream _stream;
        private readonly BinaryReader _reader;

        internal Reader(byte[] bytes)
        {
            _stream = new MemoryStream(bytes);
            _reader = new BinaryReader(_stream);
        }

        internal long Remaining => _stream.Length - _stream.Position;

        public int ReadInt32() => _reader.ReadInt32();
        public byte ReadUInt8Unpacked() => _reader.ReadByte();
        public bool ReadBoolean() => _reader.ReadBoolean();
        public float ReadSingle() => _reader.ReadSingle();

        public string ReadString()
        {
            int length = ReadInt32();
            if (length < 0) return null;
            byte[] bytes = _reader.ReadBytes(length);
            if (bytes.Length < length) throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
