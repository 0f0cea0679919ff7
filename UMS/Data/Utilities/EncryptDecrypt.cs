using System.Security.Cryptography;
using System.Text;

namespace UMS.Data.Utilities
{
    /// <summary>
    /// The secrets a database stores (passwords, API tokens). When the database's EncryptLogins is on,
    /// they are AES encrypted with a key derived from its EncryptionSalt and stored as base64 of IV + cipher text;
    /// otherwise they are stored as they are.
    /// </summary>
    public static class EncryptDecrypt
    {
        public static string GetDecryptedValue(bool encryption, byte[] salt, string value)
        {
            if (!encryption || string.IsNullOrEmpty(value))
            {
                return value;
            }
            byte[] data = Convert.FromBase64String(value);
            using Aes aes = CreateAes(salt);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        public static string SetEncryptedValue(bool encryption, byte[] salt, string value)
        {
            if (!encryption || string.IsNullOrEmpty(value))
            {
                return value;
            }
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            using Aes aes = CreateAes(salt);
            return Convert.ToBase64String([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv)]);
        }

        private static Aes CreateAes(byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(salt ?? []);
            return aes;
        }
    }
}
