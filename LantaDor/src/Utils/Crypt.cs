/*
 * Encrypts and decrypts strings with a password. Each Encrypt call draws a fresh random 16-byte
 * salt and IV, derives a 16-byte key with PBKDF2 (Rfc2898DeriveBytes), and encrypts with Rijndael
 * in CBC mode with PKCS7 padding. It returns Base64 of salt, IV and ciphertext, joined in that
 * order. Decrypt splits this layout apart and repeats the key derivation, so both calls need the
 * same password.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LantaDor.Utils
{
    public sealed class Crypt
    {
        /// <summary>
        /// Used as the block size in bits and, divided by 8, as the byte length of the salt, IV and
        /// key (16 each). Changing it breaks decryption of existing data.
        /// </summary>
        private const int Keysize = 128;

        /// <summary>
        /// A different iteration count derives a different key, so data encrypted before a change
        /// would no longer decrypt.
        /// </summary>
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string key)
        {
            // A new salt and IV on every call make two encryptions of the same text differ.
            var saltStringBytes = Generate128BitsOfRandomEntropy();
            var ivStringBytes = Generate128BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(key, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                cryptoStream.FlushFinalBlock();
                                // Worked size: "hello" is 5 UTF-8 bytes, padded to one 16-byte
                                // block, so the output is 16 + 16 + 16 = 48 bytes, or 64 Base64
                                // characters. Empty text still produces one padding block and the
                                // same 48 bytes.
                                var cipherTextBytes = saltStringBytes;
                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            // Throws FormatException if the input is not valid Base64.
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
            // The ciphertext is everything after the first 32 bytes.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();
            using (var password = new Rfc2898DeriveBytes(key, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // Plaintext is never longer than the ciphertext, because padding
                                // only adds bytes, so this buffer is big enough.
                                // decryptedByteCount trims off the unused tail.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

        private static byte[] Generate128BitsOfRandomEntropy()
        {
            // Fills 16 bytes from the cryptographic random number generator.
            var randomBytes = new byte[Keysize / 8];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }
    }
}
