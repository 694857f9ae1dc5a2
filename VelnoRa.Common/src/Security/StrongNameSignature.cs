using System;
using System.IO;
using System.Security.Cryptography;

namespace VelnoRa.Common.Security
{
    /// <summary>
    /// Checks the strong-name signature of an assembly file: the SHA-1 hash of its image (the
    /// headers with the checksum and the certificate table entry zeroed, then the raw data of
    /// each section less the signature itself) must verify against the signature with the given
    /// public key, as an assembly's GetPublicKey gives it.
    /// </summary>
    public static class StrongNameSignature
    {
        private const int PublicKeyHeaderSize = 12;
        private const int SectionHeaderSize = 40;

        /// <summary>
        /// False for a file whose signature is missing, does not match its content or was made
        /// with another key, and for a file that is not an assembly.
        /// </summary>
        public static bool Verify(string filePath, byte[] publicKey)
        {
            try
            {
                var image = File.ReadAllBytes(filePath);
                var peHeader = BitConverter.ToInt32(image, 0x3c);
                var sectionCount = BitConverter.ToUInt16(image, peHeader + 6);
                var optionalHeader = peHeader + 24;
                var sectionTable = optionalHeader + BitConverter.ToUInt16(image, peHeader + 20);
                // PE32+ images have four more bytes in each of four fields before the directories.
                var dataDirectories = optionalHeader + (BitConverter.ToUInt16(image, optionalHeader) == 0x20b ? 112 : 96);

                int ToFileOffset(int rva)
                {
                    for (var section = sectionTable; section < sectionTable + sectionCount * SectionHeaderSize; section += SectionHeaderSize)
                    {
                        var virtualAddress = BitConverter.ToInt32(image, section + 12);
                        if (rva >= virtualAddress && rva < virtualAddress + BitConverter.ToInt32(image, section + 8))
                            return rva - virtualAddress + BitConverter.ToInt32(image, section + 20);
                    }
                    throw new BadImageFormatException("Address outside the sections.", filePath);
                }

                // The CLI header is the fifteenth data directory; its strong-name signature
                // directory is at offset 32.
                var cliHeader = ToFileOffset(BitConverter.ToInt32(image, dataDirectories + 14 * 8));
                var signatureSize = BitConverter.ToInt32(image, cliHeader + 36);
                if (signatureSize == 0)
                    return false;
                var signatureOffset = ToFileOffset(BitConverter.ToInt32(image, cliHeader + 32));

                using (var hash = SHA1.Create())
                using (var rsa = new RSACryptoServiceProvider())
                {
                    var headers = new byte[sectionTable + sectionCount * SectionHeaderSize];
                    Array.Copy(image, headers, headers.Length);
                    Array.Clear(headers, optionalHeader + 64, 4);
                    Array.Clear(headers, dataDirectories + 4 * 8, 8);
                    hash.TransformBlock(headers, 0, headers.Length, null, 0);
                    for (var section = sectionTable; section < headers.Length; section += SectionHeaderSize)
                    {
                        var size = BitConverter.ToInt32(image, section + 16);
                        var start = BitConverter.ToInt32(image, section + 20);
                        if (signatureOffset >= start && signatureOffset < start + size)
                        {
                            hash.TransformBlock(image, start, signatureOffset - start, null, 0);
                            hash.TransformBlock(image, signatureOffset + signatureSize, start + size - signatureOffset - signatureSize, null, 0);
                        }
                        else
                        {
                            hash.TransformBlock(image, start, size, null, 0);
                        }
                    }
                    hash.TransformFinalBlock(new byte[0], 0, 0);

                    // The signature is stored little-endian; the key follows the blob's header.
                    var signature = new byte[signatureSize];
                    Array.Copy(image, signatureOffset, signature, 0, signatureSize);
                    Array.Reverse(signature);
                    var keyBlob = new byte[publicKey.Length - PublicKeyHeaderSize];
                    Array.Copy(publicKey, PublicKeyHeaderSize, keyBlob, 0, keyBlob.Length);
                    rsa.ImportCspBlob(keyBlob);
                    return rsa.VerifyHash(hash.Hash, CryptoConfig.MapNameToOID("SHA1"), signature);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException || ex is BadImageFormatException || ex is CryptographicException)
            {
                return false;
            }
        }
    }
}
