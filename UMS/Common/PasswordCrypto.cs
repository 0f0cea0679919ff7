using System.Security.Cryptography;
using System.Text;

namespace UMS.Common
{
    /// <summary>
    /// Encrypts a value with a shared key for use in a web address (the picture web service's parameters):
    /// AES with the SHA-256 of the key, a random IV in front of the cipher text, all base64.
    /// </summary>
    public static class PasswordCrypto
    {
        public static string Encrypt(string text, string key)
        {
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), iv)]);
        }
    }
}
