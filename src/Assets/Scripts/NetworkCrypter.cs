/*
 * Encrypts and decrypts strings with AES-128 in CBC mode with PKCS7 padding, carrying the
 * ciphertext as Base64. The key comes from calc, which combines two built-in hex strings byte by
 * byte. The IV is the first 32 hex characters of Digest.GetRequestHash(salt, key), so both ends
 * must pass the same salt and key. FromHexString turns each pair of hex characters into one byte
 * for the key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
    public class NetworkCrypter
    {
        static string kkk = "00000000000000000000000000000000";
        static string kkv = "00000000000000000000000000000000";

        protected static RijndaelManaged GetAes(string aesKey, string aesIv)
        {
            RijndaelManaged aes = new RijndaelManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            // Each hex string must supply 32 hex characters, giving 16 bytes to match the 128-bit
            // KeySize and BlockSize.
            aes.Key = FromHexString(aesKey);
            aes.IV = FromHexString(aesIv);
            return aes;
        }

        public static byte[] FromHexString(string str)
        {
            // An odd trailing character is ignored, so "0aF" yields the single byte 0x0A. A
            // non-hex pair makes Convert.ToByte throw FormatException.
            int num = str.Length / 2;
            byte[] array = new byte[num];
            int startIndex = 0;
            for (int i = 0; i < num; i++)
            {
                array[i] = Convert.ToByte(str.Substring(startIndex, 2), 16);
                startIndex += 2;
            }
            return array;
        }

        private static string gk()
        {
            return calc();
        }

        private static string calc()
        {
            byte[] a = FromHexString(kkk);
            byte[] a2 = FromHexString(kkv);

            for (var i = 0; i < a.Length; i++)
            {
                // Each byte is XORed with the second array's byte at the same position, wrapping
                // when that array is shorter, and with the low byte of its index.
                a[i] = (byte)(a[i] ^ (a2[i % a2.Length] ^ (byte)i));
            }

            // BitConverter produces upper-case pairs separated by dashes; removing the dashes
            // leaves two hex characters per byte.
            string hex = BitConverter.ToString(a);
            return hex.Replace("-", string.Empty);
        }

        public static string Encrypt(string salt, string key, string content)
        {
            string request = Digest.GetRequestHash(salt, key);
            string aesKey = gk().Substring(0, 32);
            // The request hash must be at least 32 characters long, or Substring throws.
            string aesIv = request.Substring(0, 32);

            RijndaelManaged aes = GetAes(aesKey, aesIv);
            ICryptoTransform encryptor = aes.CreateEncryptor();

            byte[] result;
            using (var ms = new MemoryStream())
            using (var encrypting = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                byte[] tmp = Encoding.UTF8.GetBytes(content);
                encrypting.Write(tmp, 0, tmp.Length);
                // FlushFinalBlock writes the final padded block, so the stream must be flushed
                // before ms is read.
                encrypting.FlushFinalBlock();
                result = ms.ToArray();
            }

            return Convert.ToBase64String(result);
        }

        public static string Decrypt(string salt, string key, string content)
        {
            string request = Digest.GetRequestHash(salt, key);
            string aesKey = gk().Substring(0, 32);
            string aesIv = request.Substring(0, 32);

            RijndaelManaged aes = GetAes(aesKey, aesIv);
            ICryptoTransform decryptor = aes.CreateDecryptor();

            byte[] encodedString = Convert.FromBase64String(content);
            // The buffer is as long as the ciphertext, which is always at least the plaintext
            // length because PKCS7 adds 1 to 16 bytes.
            byte[] decodedString = new byte[encodedString.Length];

            MemoryStream ms = new MemoryStream(encodedString);
            CryptoStream decrypting = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
            // With false, reaching the end of the stream returns without throwing, and the unused
            // tail of the buffer stays zero.
            decrypting.ReadAtLeast(decodedString, decodedString.Length, false);

            // The zero tail decodes to NUL characters, which are trimmed. Any plaintext that
            // itself ends in NUL characters loses them too.
            return Encoding.UTF8.GetString(decodedString).TrimEnd('\0');
        }

    }
}
