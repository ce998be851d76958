// Stand-in for the maker's jalrobex.storage.encryption.V0 encryption (no registry serves it): AES keyed by a hash of the given key bytes.
using System.IO;
using System.Security.Cryptography;

namespace jalrobex.storage.encryption.V0
{
    public static class Encryption
    {
        /// <summary>Returns the random IV followed by the AES-CBC cipher text.</summary>
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    crypto.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            using (var aes = CreateAes(key))
            using (var output = new MemoryStream())
            {
                var iv = new byte[aes.BlockSize / 8];
                System.Array.Copy(encrypted, iv, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    crypto.Write(encrypted, iv.Length, encrypted.Length - iv.Length);
                }
                return output.ToArray();
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(key);
            }
            return aes;
        }
    }
}
