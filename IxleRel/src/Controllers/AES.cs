/*
 * Encrypts and decrypts strings with AES, passing ciphertext around as Base64 and deriving the key
 * from the UTF-8 bytes of a string. Both methods use a new 16-byte array as the IV, so a round
 * trip works only when both calls get the same key. Any exception in either method gives an empty
 * string instead of an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IxleRel.Controllers
{
    public static class AES
    {
        public static string DecryptString(string cipherText, string key = "CHANGE_ME_16_CHR")
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] buffer = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    // The key's UTF-8 byte count must be 16, 24 or 32. A 16-character ASCII key
                    // gives 16 bytes and AES-128; any other length throws here, and the method
                    // returns an empty string.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                // A wrong key or altered ciphertext usually fails the final
                                // padding check while reading, and the catch below handles it.
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }catch (Exception)
            {
                return "";
            }
            
        }

        public static string EncryptString(string plainText, string key = "CHANGE_ME_16_CHR")
        {
            try
            {
                byte[] iv = new byte[16];

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;
                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                            {
                                streamWriter.Write(plainText);
                            }

                            // Disposing the writer also closes the CryptoStream, which writes the
                            // final padded block, and ToArray still works on the closed
                            // MemoryStream. For example, five ASCII characters pad to 16 bytes,
                            // which become 24 Base64 characters.
                            return Convert.ToBase64String(memoryStream.ToArray());
                        }
                    }
                }
            }catch (Exception)
            {
                return "";
            }
        }
    }
}
