using System;
using System.Security.Cryptography;

namespace DRANOVAN.XNA.Security
{
    /// <summary>
    /// AES encryption of saved data. The output is the 16-byte IV followed by the cipher text; the IV is
    /// derived from the key and the data, so the same key and data always give the same output.
    /// </summary>
    public static class SecurityTools
    {
        private const int IVLength = 16;

        public static byte[] EncryptData(byte[] key, byte[] data)
        {
            byte[] iv = new byte[IVLength];
            // HMAC-SHA256 yields 32 bytes, and only the first 16 are kept as the IV.
            Array.Copy(HMACSHA256.HashData(key, data), iv, IVLength);

            using (Aes aes = CreateAes(key))
            {
                byte[] cipher = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
                byte[] result = new byte[IVLength + cipher.Length];
                Array.Copy(iv, result, IVLength);
                Array.Copy(cipher, 0, result, IVLength, cipher.Length);
                return result;
            }
        }

        public static byte[] DecryptData(byte[] key, byte[] data)
        {
            using (Aes aes = CreateAes(key))
            {
                // The input must hold at least the 16-byte IV, because a shorter array throws when
                // the spans are built.
                return aes.DecryptCbc(new ReadOnlySpan<byte>(data, IVLength, data.Length - IVLength),
                    new ReadOnlySpan<byte>(data, 0, IVLength), PaddingMode.PKCS7);
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            Aes aes = Aes.Create();
            // Hashing turns a key of any length into 32 bytes, so AES-256 is always used.
            aes.Key = SHA256.HashData(key);
            return aes;
        }
    }
}
