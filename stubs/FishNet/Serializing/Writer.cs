/* Stand-in for the FishNet networking library: Writer, which writes values as bytes
 * (little-endian; a string as its UTF-8 length, -1 for null, then its bytes). */
using System.IO;
using System.Text;

namespace FishNet.Serializing
{
    public class Writer
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public Writer() { _writer = new BinaryWriter(_stream); }

        public void WriteInt32(int value) => _writer.Write(value);
        public void WriteUInt8Unpacked(byte value) => _writer.Write(value);
        public void WriteBoolean(bool value) => _writer.Write(value);
        public void WriteSingle(float value) => _writer.Write(value);

        public void WriteString(string value)
        {
            if (value is null)
            {
                WriteInt32(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(bytes.Length);
            _writer.Write(bytes);
        }

        internal byte[] ToArray() => _stream.ToArray();
    }
}
