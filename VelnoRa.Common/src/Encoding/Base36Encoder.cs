/*
 * Converts between non-negative BigIntegers and base-36 text. Encode takes remainders of division
 * by 36 and prepends each digit; Decode folds the digits from left to right, multiplying by 36.
 * For example, 1295 gives remainder 35, which is Z, then quotient 35, which is another Z, so it
 * encodes as "ZZ".
 */
using System;
using System.Numerics;
using System.Text;

namespace VelnoRa.Common.Encoding
{
    /// <summary>
    /// Non-negative integers in base 36, digits 0-9 then A-Z.
    /// </summary>
    public static class Base36Encoder
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string Encode(BigInteger value)
        {
            if (value.Sign < 0)
                throw new ArgumentOutOfRangeException(nameof(value));
            if (value.IsZero)
                return "0";
            var builder = new StringBuilder();
            while (!value.IsZero)
            {
                // Digits are produced least significant first, so each one is inserted at the
                // front.
                builder.Insert(0, EncodeDigit((int)(value % 36)));
                value /= 36;
            }
            return builder.ToString();
        }

        public static BigInteger Decode(string value)
        {
            BigInteger result = BigInteger.Zero;
            // Leading zeros add nothing, so "007" decodes to 7, and lowercase is accepted, so "zz"
            // decodes to 1295.
            foreach (var c in value)
                result = result * 36 + DecodeDigit(c);
            return result;
        }

        /// <summary>
        /// A digit outside 0 to 35 throws IndexOutOfRangeException.
        /// </summary>
        public static char EncodeDigit(int digit) => Digits[digit];

        public static int DecodeDigit(char digit)
        {
            var value = Digits.IndexOf(char.ToUpperInvariant(digit));
            if (value < 0)
                throw new FormatException("'" + digit + "' is not a base 36 digit.");
            return value;
        }
    }
}
