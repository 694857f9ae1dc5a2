/*
 * Reads and writes fixed-width fields and length-prefixed strings on any Stream. Nothing in the
 * data marks field types, so every read must match the write in type and order. Reads throw
 * EndOfStreamException on short data rather than return partial values.
 */
using System;
using System.IO;

namespace VelnoRa.Common.IO
{
    /// <summary>
    /// Binary fields in BitConverter's byte order. A string is its UTF-8 byte count as a UInt32
    /// followed by the bytes; a byte array is written raw, its length known to the reader.
    /// </summary>
    public static class StreamExtensions
    {
        public static byte ReadSingleByte(this Stream stream)
        {
            var value = stream.ReadByte();
            // ReadByte returns -1 at the end of the stream.
            if (value < 0)
                throw new EndOfStreamException();
            return (byte)value;
        }

        /// <summary>
        /// Sixteen bytes in Guid's own byte layout, which matches Write(Guid).
        /// </summary>
        public static Guid ReadGuid(this Stream stream) => new Guid(stream.ReadBytes(16));

        public static int ReadInt(this Stream stream) => BitConverter.ToInt32(stream.ReadBytes(sizeof(int)), 0);

        public static uint ReadUInt(this Stream stream) => BitConverter.ToUInt32(stream.ReadBytes(sizeof(uint)), 0);

        public static bool ReadBoolean(this Stream stream) => stream.ReadSingleByte() != 0;

        /// <summary>
        /// The UInt32 byte count is read first. On a little-endian machine "hé" is 03 00 00 00 68
        /// C3 A9.
        /// </summary>
        public static string ReadString(this Stream stream) => System.Text.Encoding.UTF8.GetString(stream.ReadBytes(stream.ReadUInt()));

        public static byte[] ReadBytes(this Stream stream, uint count)
        {
            var bytes = new byte[count];
            var offset = 0;
            while (offset < count)
            {
                // Read may return fewer bytes than requested, so the loop continues until the
                // buffer is full. A return of 0 means the stream ended early.
                var read = stream.Read(bytes, offset, (int)count - offset);
                if (read == 0)
                    throw new EndOfStreamException();
                offset += read;
            }
            return bytes;
        }

        public static void Write(this Stream stream, Guid value) => stream.Write(value.ToByteArray());

        public static void Write(this Stream stream, int value) => stream.Write(BitConverter.GetBytes(value));

        public static void Write(this Stream stream, uint value) => stream.Write(BitConverter.GetBytes(value));

        public static void Write(this Stream stream, bool value) => stream.WriteByte(value ? (byte)1 : (byte)0);

        public static void Write(this Stream stream, string value)
        {
            // A null string is written as an empty one, so the reader gets "" back.
            var bytes = System.Text.Encoding.UTF8.GetBytes(value ?? "");
            stream.Write((uint)bytes.Length);
            stream.Write(bytes);
        }

        /// <summary>
        /// No length prefix is written; the reader must pass the count to ReadBytes itself.
        /// </summary>
        public static void Write(this Stream stream, byte[] value) => stream.Write(value, 0, value.Length);
    }
}
