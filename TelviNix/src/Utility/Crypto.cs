/*
 * Encrypts and decrypts UTF-8 strings with AES, deriving the key and IV again from the password
 * and salt on every call. Decryption therefore needs the same password and the salt that was used
 * to encrypt.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelviNix.Utility
{
    /// <summary>
    /// AES for the locally kept login password; the key and IV are derived from a password and salt.
    /// </summary>
    public static class Crypto
    {
        public static readonly string pass = "TelviNix-offline-login";

        public static byte[] CreateSalt(int lengthInBytes)
        {
            byte[] salt = new byte[lengthInBytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            return salt;
        }

        public static byte[] EncryptAes(string data, string password, byte[] salt)
        {
            using (Aes aes = CreateAes(password, salt))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(data);
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        public static string DecryptAes(byte[] data, string password, byte[] salt)
        {
            using (Aes aes = CreateAes(password, salt))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>
        /// PBKDF2 with 10000 iterations: the first 32 derived bytes become a 256-bit key and the
        /// next 16 the IV, so a given password and salt always give the same key and IV.
        /// </summary>
        private static Aes CreateAes(string password, byte[] salt)
        {
            using (var derived = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                Aes aes = Aes.Create();
                aes.Key = derived.GetBytes(32);
                aes.IV = derived.GetBytes(16);
                return aes;
            }
        }
    }
}
