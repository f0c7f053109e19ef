using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelneNiaCore
{
    /// <summary>
    /// Reversible encryption of short secrets (stored server and SMTP passwords) into Base64 text that can be
    /// kept in an nvarchar column. It hides the text from a casual reader of the repository; the key is fixed
    /// in the program, so it is no protection against someone who has the program.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("SelneNia.Repository.QuickCrypt.1");   // 32 bytes
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("SelneNia.QuickIV");                     // 16 bytes

        /// <summary>
        /// Encrypts the text to Base64; null or "" gives "".
        /// </summary>
        public static string QuickEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            using (SymmetricAlgorithm algorithm = CreateAlgorithm())
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor(Key, IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(cipher);
            }
        }

        /// <summary>
        /// Decrypts text made by QuickEncrypt; null, "" or text that QuickEncrypt did not make gives "".
        /// </summary>
        public static string QuickDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                using (SymmetricAlgorithm algorithm = CreateAlgorithm())
                using (ICryptoTransform decryptor = algorithm.CreateDecryptor(Key, IV))
                {
                    byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            SymmetricAlgorithm algorithm = Aes.Create();
            algorithm.Mode = CipherMode.CBC;
            algorithm.Padding = PaddingMode.PKCS7;
            return algorithm;
        }
    }
}
