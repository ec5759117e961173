using System.IO;
using System.Text;

namespace solrarel
{
    /// <summary>
    /// Messages are UTF-16 text behind a 2-byte big-endian byte-count prefix, e.g. "hi" is 4 bytes,
    /// sent as 0x00 0x04 then the bytes.
    /// </summary>
    public class StringStream
    {
        private Stream _stream;
        private UnicodeEncoding _streamEncoding;

        public StringStream(Stream stream)
        {
            _stream = stream;
            _streamEncoding = new UnicodeEncoding();
        }

        public string Read()
        {
            int length = 0;
            // Get the length of string
            length = _stream.ReadByte() * 256;
            // High byte first: 0x01 0x02 means 258 bytes.
            length += _stream.ReadByte();
            if (length < 0)
            {
                throw new EndOfStreamException();
            }
            var inBuffer = new byte[length];

            // Read the actual string, which may arrive in several chunks
            for (int read = 0, count; read < length; read += count)
            {
                if ((count = _stream.Read(inBuffer, read, length - read)) == 0)
                {
                    throw new EndOfStreamException();
                }
            }

            // Combine the bytes and convert to string
            return _streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// Returns the full encoded size plus 2, even when the payload was cut at 65535 bytes.
        /// </summary>
        public int Write(string message)
        {
            // Write the string to the stream
            byte[] outBuffer = _streamEncoding.GetBytes(message);
            int length = outBuffer.Length;
            // The prefix holds at most 65535, so longer messages are truncated, possibly in the
            // middle of a character.
            length = length > 65535 ? 65535 : length;
            _stream.WriteByte((byte)(length / 256));
            _stream.WriteByte((byte)(length & 255));
            _stream.Write(outBuffer, 0, length);
            _stream.Flush();

            // Return the size of the encoded string plus the length prefix
            return outBuffer.Length + 2;
        }
    }
}
