using System;
using System.Security.Cryptography;

namespace GuardianWebCore.Utils
{
    /// <summary>
    /// Utility that handles generation of keys and salt for a given password
    /// </summary>
    public class PasswordUtil
    {
        #region Constants
        public const int KEY_LENGTH = 20;
        public const int SALT_LENGTH = 20;
        public const int ITERATION_COUNT = 10000;
        #endregion

        #region Static methods

        /// <summary>
        /// Gets a zero-filled salt buffer
        /// </summary>
        public static byte[] SaltBuffer { get { return new byte[SALT_LENGTH]; } }

        /// <summary>
        /// Gets a zero-filled key buffer
        /// </summary>
        public static byte[] KeyBuffer { get { return new byte[KEY_LENGTH]; } }

        /// <summary>
        /// Gets whether or not the given password generates the given key and salt
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="key">Key</param>
        /// <param name="salt">Salt</param>
        /// <returns></returns>
        public static bool IsPasswordValid(string password, byte[] key, byte[] salt)
        {
            using (Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, salt, ITERATION_COUNT, HashAlgorithmName.SHA256))
            {
                byte[] calculatedKey = derivedBytes.GetBytes(KEY_LENGTH);
                return calculatedKey.AsSpan().SequenceEqual(key);
            }
        }

        public struct KeyAndSalt
        {
            public byte[] salt;
            public byte[] key;
        }
        /// <summary>
        /// Generates a new key and salt from the given password
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>Key and salt</returns>
        public static KeyAndSalt GenerateKeyAndSalt(string password)
        {
            using (Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, SALT_LENGTH, ITERATION_COUNT, HashAlgorithmName.SHA256))
            {

                byte[] salt = derivedBytes.Salt;
                byte[] key = derivedBytes.GetBytes(KEY_LENGTH);

                return new KeyAndSalt { salt = salt, key = key };
            }
        }

        #endregion
    }

    /// <summary>
    /// Utility that handles generation of keys and salt for a given password
    /// </summary>
    public class OldPasswordUtil
    {
        #region Constants
        public const int KEY_LENGTH = 20;
        public const int SALT_LENGTH = 20;
        #endregion

        #region Static methods

        /// <summary>
        /// Gets a zero-filled salt buffer
        /// </summary>
        public static byte[] SaltBuffer { get { return new byte[SALT_LENGTH]; } }

        /// <summary>
        /// Gets a zero-filled key buffer
        /// </summary>
        public static byte[] KeyBuffer { get { return new byte[KEY_LENGTH]; } }

        /// <summary>
        /// Gets whether or not the given password generates the given key and salt
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="key">Key</param>
        /// <param name="salt">Salt</param>
        /// <returns></returns>
        public static bool IsPasswordValid(string password, byte[] key, byte[] salt)
        {
            using (Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, salt))
            {
                byte[] calculatedKey = derivedBytes.GetBytes(KEY_LENGTH);
                return calculatedKey.AsSpan().SequenceEqual(key);
            }
        }

        public struct KeyAndSalt
        {
            public byte[] salt;
            public byte[] key;
        }
        /// <summary>
        /// Generates a new key and salt from the given password
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>Key and salt</returns>
        public static KeyAndSalt GenerateKeyAndSalt(string password)
        {
            using (Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, SALT_LENGTH))
            {

                byte[] salt = derivedBytes.Salt;
                byte[] key = derivedBytes.GetBytes(KEY_LENGTH);

                return new KeyAndSalt { salt = salt, key = key };
            }
        }

        #endregion
    }
}
