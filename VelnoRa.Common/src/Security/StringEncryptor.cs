using System;
using System.IO;
using System.Security.Cryptography;

namespace VelnoRa.Common.Security
{
    /// <summary>
    /// Reversible AES encryption of short strings, such as stored passwords and logged request
    /// parameters. The output is Base64 text holding the IV followed by the cipher text.
    /// </summary>
    public static class StringEncryptor
    {
        private static readonly byte[] Key = new SHA256Managed().ComputeHash(System.Text.Encoding.UTF8.GetBytes("VelnoRa.Common.Security.StringEncryptor"));

        public static string Encrypt(string text)
        {
            if (text == null)
                return null;
            using (var aes = Aes.Create())
            using (var stream = new MemoryStream())
            {
                aes.Key = Key;
                aes.GenerateIV();
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (var cryptoStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Item1 is the clear text, or null when the input is null or cannot be decrypted; Item2
        /// tells whether decryption succeeded.
        /// </summary>
        public static Tuple<string, bool> TryDecrypt(string encryptedText)
        {
            if (encryptedText == null)
                return Tuple.Create((string)null, false);
            try
            {
                var data = Convert.FromBase64String(encryptedText);
                using (var aes = Aes.Create())
                {
                    aes.Key = Key;
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var clear = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Tuple.Create(System.Text.Encoding.UTF8.GetString(clear), true);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                return Tuple.Create((string)null, false);
            }
        }
    }
}
