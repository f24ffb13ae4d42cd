/*
 * Encrypts and decrypts strings with AES and returns Base64 text that carries the IV in front of
 * the ciphertext. The one-argument overloads pass the class's built-in key to the two-argument
 * ones, so text encrypted under one key string decrypts only with that same string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PribeVio.Ignite.Security
{
    public static class EncryptionHelper
    {
        /// <summary>
        /// Default key string; its UTF-8 bytes become the AES key, so their count must be a valid
        /// AES key size.
        /// </summary>
        private const string keyString = "KEY_PLACEHOLDER_0123456789ABCDEF";

        public static string EncryptString(string text)
        {
            return EncryptString(text, keyString);
        }

        public static string EncryptString(string text, string keyString)
        {
            // The key is the raw UTF-8 bytes of the string; a length other than 16, 24 or 32 bytes
            // makes CreateEncryptor throw.
            byte[] key = Encoding.UTF8.GetBytes(keyString);

            using (Aes aes = Aes.Create())
            {
                // Aes.Create generates a random IV for each instance, so encrypting the same text
                // twice gives different output.
                using (ICryptoTransform encryptor = aes.CreateEncryptor(key, aes.IV))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer and then the CryptoStream flushes the final
                            // padded block into the memory stream; the bytes are read only after
                            // both using blocks end, because reading earlier would miss that last
                            // block.
                            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                            {
                                streamWriter.Write(text);
                            }
                        }

                        byte[] iv = aes.IV;
                        byte[] encryptedContent = memoryStream.ToArray();

                        // The output is the IV followed by the ciphertext; e.g. "hello" is 5
                        // bytes, padded to one 16-byte block, so 16 + 16 = 32 bytes, which is 44
                        // Base64 characters.
                        byte[] result = new byte[iv.Length + encryptedContent.Length];

                        Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                        Buffer.BlockCopy(encryptedContent, 0, result, iv.Length, encryptedContent.Length);

                        return Convert.ToBase64String(result);
                    }
                }
            }
        }

        public static string DecryptString(string text)
        {
            return DecryptString(text, keyString);
        }

        public static string DecryptString(string cipherText, string keyString)
        {
            // Reverses the layout built by EncryptString: the first 16 bytes are the IV and the
            // rest is ciphertext, so any input must decode to at least 16 bytes.
            byte[] fullCipher = Convert.FromBase64String(cipherText);

            byte[] iv = new byte[16];
            byte[] cipher = new byte[fullCipher.Length - iv.Length];

            Buffer.BlockCopy(fullCipher, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(fullCipher, iv.Length, cipher, 0, fullCipher.Length - iv.Length);

            byte[] key = Encoding.UTF8.GetBytes(keyString);

            using (Aes aesAlgorithm = Aes.Create())
            {
                using (ICryptoTransform decryptor = aesAlgorithm.CreateDecryptor(key, iv))
                {
                    string result;

                    using (MemoryStream memoryStream = new MemoryStream(cipher))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                result = streamReader.ReadToEnd();
                            }
                        }
                    }

                    return result;
                }
            }
        }
    }
}
