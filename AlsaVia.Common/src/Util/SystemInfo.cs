/*
 * Derives a machine identifier from hardware data and checks product keys against it. ComputerID
 * combines processor and BIOS identifiers through WMI, encodes the result in base 36 and appends a
 * check digit. It then pads to sixteen characters and groups them as XXXX-XXXX-XXXX-XXXX.
 * GetMaxDevicesCount reverses a key with a fixed XOR mask and compares it group by group with that
 * ID.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using VelnoRa.Common.Encoding;

namespace AlsaVia.Common.Util
{
    public static class SystemInfo
    {
        public static string ComputerID
        {
            get
            {
                // After encoding, every 'Z' becomes 'A', so the raw part never contains 'Z'.
                var raw = Base36Encoder.Encode(GetCombinedID()).Replace('Z', 'A');
                // Check digit is the sum of the raw digits' values modulo 36. For example, digits
                // worth 20, 30 and 5 sum to 55, and 55 % 36 = 19, so the digit encoding 19 is
                // appended.
                var chk = Base36Encoder.EncodeDigit(raw.Select(Base36Encoder.DecodeDigit).Sum() % 36);
                // Left-padding with zeros makes the first three groups exactly four characters
                // long. Any characters beyond sixteen end up in the last group.
                var requestCode = (raw + chk).PadLeft(16, '0');
                return requestCode.Substring(0, 4) + "-" + requestCode.Substring(4, 4) + "-" +
                    requestCode.Substring(8, 4) + "-" + requestCode.Substring(12);
            }
        }

        /// <summary>
        /// Returns the count only when all four key groups exceed the matching ID groups by the
        /// same amount, and 0 otherwise. For example, differences of 3, 3, 3, 3 return 3, while 3,
        /// 3, 2, 3 return 0. Any exception, such as a null key or an ID shorter than twelve
        /// characters after removing dashes, also returns 0.
        /// </summary>
        public static int GetMaxDevicesCount(string systemID, string key)
        {
            try
            {
                // Dashes and surrounding spaces are removed and the key is upper-cased before
                // decoding. It is XORed with a fixed mask, re-encoded and padded to sixteen
                // characters, so it splits into the same groups as the ID.
                var keyRaw = Base36Encoder.Encode(Base36Encoder.Decode(key.Replace("-", "").ToUpper().Trim()) ^ Base36Encoder.Decode("VELNORACMPN")).PadLeft(16, '0');
                BigInteger xkey1 = Base36Encoder.Decode(keyRaw.Substring(0, 4));
                BigInteger xkey2 = Base36Encoder.Decode(keyRaw.Substring(4, 4));
                BigInteger xkey3 = Base36Encoder.Decode(keyRaw.Substring(8, 4));
                BigInteger xkey4 = Base36Encoder.Decode(keyRaw.Substring(12));

                var idRaw = systemID.Replace("-", "").ToUpper().Trim();
                BigInteger yxid1 = Base36Encoder.Decode(idRaw.Substring(0, 4));
                BigInteger yxid2 = Base36Encoder.Decode(idRaw.Substring(4, 4));
                BigInteger yxid3 = Base36Encoder.Decode(idRaw.Substring(8, 4));
                BigInteger yxid4 = Base36Encoder.Decode(idRaw.Substring(12));

                // The casts throw on differences outside the int range, and the catch then turns
                // that into 0.
                int count1 = (int)(xkey1 - yxid1);
                int count2 = (int)(xkey2 - yxid2);
                int count3 = (int)(xkey3 - yxid3);
                int count4 = (int)(xkey4 - yxid4);

                if (count1 == count2
                    && count1 == count3
                    && count1 == count4)
                    return count1;
                else
                    return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static BigInteger GetCombinedID()
        {
            // Addition binds tighter than XOR, so the processor and BIOS sums are added first,
            // then masked, then reduced modulo a fixed constant.
            return (GetProcessorID() + GetBIOSId() ^ Base36Encoder.Decode("ALNEVEX000DENTAL")) % Base36Encoder.Decode("1000000000000000");
        }

        private static BigInteger GetBIOSId()
        {
            BigInteger id = new BigInteger(0);
            var mosBios = new ManagementObjectSearcher("select * from Win32_BIOS");
            foreach (var obj in mosBios.Get())
            {
                var serialnumber = obj.Properties.Cast<PropertyData>().FirstOrDefault(p => p.Name == "SerialNumber");
                if (serialnumber?.Value != null)
                {
                    string rawBIOSId = serialnumber.Value.ToString();
                    // Each serial is trimmed and upper-cased, stripped of everything but A-Z and
                    // 0-9, and read as base 36. Several BIOS entries are summed.
                    id += Base36Encoder.Decode(new Regex("[^A-Z0-9]").Replace((rawBIOSId.Trim().ToUpper()), ""));
                }
            }
            return id;
        }

        private static BigInteger GetProcessorID()
        {
            BigInteger id = new BigInteger(0);
            var moProcessors = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (var moProcessor in moProcessors.Get())
            {
                var processorId = moProcessor.Properties.Cast<PropertyData>().FirstOrDefault(p => p.Name == "ProcessorId");
                if (processorId?.Value != null)
                {
                    string rawProcessorID = processorId.Value.ToString();
                    // HexNumber parsing treats a leading digit of 8 or higher as a negative
                    // two's-complement value, so Abs keeps each contribution positive. Values from
                    // several processors are summed.
                    id += BigInteger.Abs(BigInteger.Parse(rawProcessorID, NumberStyles.HexNumber));
                }
            }
            return id;
        }
    }
}
