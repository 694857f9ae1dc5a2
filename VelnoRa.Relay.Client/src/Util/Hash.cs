/*
 * Computes a CRC-32 over the bytes of a stream from its current position to the end, using a
 * 256-entry lookup table built once when the class is first used; the stream is left at its end.
 */
using System.IO;

namespace VelnoRa.Relay.Client.Util
{
    /// <summary>
    /// CRC-32 (IEEE) of a stream's content, as eight hex digits.
    /// </summary>
    public static class Hash
    {
        private static readonly uint[] Table = CreateTable();

        public static string Compute(Stream stream)
        {
            // Starts at all ones and inverts the result at the end, as standard CRC-32 requires;
            // x8 keeps leading zeros, so the result is always eight digits.
            var crc = 0xFFFFFFFFu;
            var buffer = new byte[81920];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (var i = 0; i < count; i++)
                    crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return (crc ^ 0xFFFFFFFFu).ToString("x8");
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
