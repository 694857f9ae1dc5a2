/*
 * Converts byte arrays to and from text with a named encoding, either base64 or lowercase hex, and
 * throws NotSupportedException for any other name.
 */
using System;
using System.Collections.Generic;

namespace VelnoRa.Relay.Client.Util
{
    /// <summary>
    /// Text encodings of binary data for transfer messages; the first is the default.
    /// </summary>
    public static class Data
    {
        public const string Base64 = "base64";
        public const string Hex = "hex";

        public static readonly IReadOnlyList<string> EncodingAlgorithms = new[] { Base64, Hex };

        public static string Encode(byte[] data, string encoding)
        {
            switch (encoding)
            {
                case Base64:
                    return Convert.ToBase64String(data);
                case Hex:
                    // BitConverter gives dashed uppercase pairs such as 0A-FF; removing the dashes
                    // and lowering the case gives 0aff.
                    return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
                default:
                    throw new NotSupportedException($"\"{encoding}\" data encoding is not supported.");
            }
        }

        public static byte[] Decode(string text, string encoding)
        {
            switch (encoding)
            {
                case Base64:
                    return Convert.FromBase64String(text);
                case Hex:
                    // An odd length drops the last digit, so abc gives the single byte 0xab;
                    // Convert.ToByte with base 16 accepts either case and throws FormatException
                    // on a pair that is not hex.
                    var data = new byte[text.Length / 2];
                    for (var i = 0; i < data.Length; i++)
                        data[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
                    return data;
                default:
                    throw new NotSupportedException($"\"{encoding}\" data encoding is not supported.");
            }
        }
    }
}
