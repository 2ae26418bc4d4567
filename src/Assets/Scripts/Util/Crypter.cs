/*
 * AES-128 string encryption keyed by a passphrase, stored as Base64 text, plus helpers that write
 * and read such text as files. GetAes turns the same passphrase into the same key and IV every
 * time, so Decrypt with that passphrase reverses Encrypt.
 */
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;

namespace Util
{
	public class Crypter
	{
        protected static AesManaged GetAes(string key)
        {
            var salt = new StringBuilder();
            // The salt depends only on the key length: a 5-character key gives ",5,5,5,5,5,5,5,5".
            for (var k = 0; k < 8; k++)
            {
                salt.Append("," + key.Length.ToString());
            }

            // PBKDF2 with 100 iterations over the UTF-8 key. Consecutive GetBytes calls continue
            // one output stream, so the first 16 bytes become the key and the next 16 become the
            // IV.
            var generator = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(salt.ToString()), 100);
            var aesKey = generator.GetBytes(16);
            var aesIV = generator.GetBytes(16);

            var aes = new AesManaged();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.IV = aesIV;
            aes.Key = aesKey;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            return aes;
        }

        /// <summary>
        /// Write to path that content encrypted by key
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="content"></param>
        public static void SaveWithEncrypt(string path, string key, string content)
        {
            // Creates missing parent folders so the StreamWriter can open the file.
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            using (var sw = new StreamWriter(path))
            {
                var crip = Crypter.Encrypt(key, content);
                sw.Write(crip);
                sw.Close();
                Common.Debug.LogFormat("{0}: Encrypt & Saved", path);
            }
        }

        /// <summary>
        /// Loads the with decrypt.
        /// </summary>
        /// <returns>The with decrypt.</returns>
        /// <param name="key">Key.</param>
        public static string LoadWithDecrypt(string path, string key)
        {
            var content = string.Empty;
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                var text = sr.ReadToEnd();

                // Any failure in Decrypt, including bad Base64 or a wrong key, is rethrown as a
                // single Exception naming the path, without the original exception attached.
                try
                {
                    content = Crypter.Decrypt(key, text);
                }
                catch
                {
                    throw new Exception("Bad PKCS7 padding. at " +path);
                }

                sr.Close();
            }

            return content;
        }


        /// <summary>
        /// AES encription. 128bit
        /// </summary>
        /// <returns>The encrypt.</returns>
		public static string Encrypt(string key, string content)
		{
            // An empty key or empty content returns an empty string rather than ciphertext.
            // Decrypt maps empty input back to empty, so the round trip holds for empty text.
            if(key.Length == 0 || content.Length == 0)
            {
                return string.Empty;
            }

            // get encryption structure
            var aes = Crypter.GetAes(key);

			byte[] src = Encoding.UTF8.GetBytes(content);

			// create encryptor
			using(ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] dest = encryptor.TransformFinalBlock(src,0,src.Length);

                return Convert.ToBase64String(dest);
			}
		}

		public static string Decrypt(string key, string crypto)
		{
            if(key.Length == 0 || crypto.Length == 0)
            {
                return string.Empty;
            }

            // get encryption structure
            var aes = Crypter.GetAes(key);

            // Throws FormatException if the text is not valid Base64. A wrong key usually surfaces
            // as a padding error from TransformFinalBlock.
            byte[] src = Convert.FromBase64String(crypto);

			// create decryptor
			using(ICryptoTransform decryptor = aes.CreateDecryptor())
			{
                byte[] dest = decryptor.TransformFinalBlock(src, 0, src.Length);

				return System.Text.Encoding.UTF8.GetString(dest);
			}
		}
    }
}
