/*
 * Encrypts and decrypts strings with AES for the alarm protocol. Text is turned into UTF-8 bytes
 * before encryption and back into text after decryption. Ciphertext travels either as a Latin-1
 * string, one byte per char, or as Base64 of those bytes. Each call builds a fresh Aes object from
 * the key through CreateAes and disposes it after its single transform.
 */
using System;
using System.Security.Cryptography;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.Core.CryptoService))]

namespace MagnuM.Core
{
    /// <summary>
    /// The alarm protocol's cipher: AES-128 in ECB mode with PKCS7 padding. The key is the UTF-8
    /// bytes of the key text, cut or zero-padded to 16. Plain strings carry one byte per char.
    /// </summary>
    public class CryptoService : ICryptoService
    {
        /// <summary>
        /// ISO-8859-1 maps every byte 0-255 to the char with the same code and back, so ciphertext
        /// survives the trip through a string unchanged.
        /// </summary>
        private static readonly Encoding s_bytes = Encoding.GetEncoding("ISO-8859-1");

        public string EncryptString(string str, string key)
        {
            using (var aes = CreateAes(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                var data = Encoding.UTF8.GetBytes(str);
                return s_bytes.GetString(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string DencryptString(string str, string key)
        {
            using (var aes = CreateAes(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                var data = s_bytes.GetBytes(str);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string EncryptBase64String(string str, string key)
        {
            // PKCS7 pads to whole 16-byte blocks, so a 5-byte text gives 16 cipher bytes and 24
            // Base64 chars, and a 16-byte text gives 32 bytes.
            return Convert.ToBase64String(s_bytes.GetBytes(EncryptString(str, key)));
        }

        public string DencryptBase64String(string base64, string key)
        {
            return DencryptString(s_bytes.GetString(Convert.FromBase64String(base64)), key);
        }

        private static Aes CreateAes(string key)
        {
            var keyBytes = new byte[16];
            var text = Encoding.UTF8.GetBytes(key ?? string.Empty);
            // A key longer than 16 UTF-8 bytes keeps its first 16, and a shorter one is followed
            // by zero bytes. A non-ASCII char takes several bytes, so the cut can fall inside a
            // char.
            Array.Copy(text, keyBytes, Math.Min(text.Length, keyBytes.Length));

            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyBytes;
            return aes;
        }
    }
}
