/*
 * Hex SHA-256 helpers. GetRequestHash stretches a salted hash over stretchCount rounds.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
    public class Digest
    {
        protected static readonly int stretchCount = 3;

	    /// <summary>
	    /// リクエスト用ハッシュを作る
	    /// </summary>
	    /// <param name="_salt">Salt.</param>
	    /// <param name="str">String.</param>
        public static string GetRequestHash(string _salt, string str)
        {
            var salt = GetSHA256(_salt);
            var hash = string.Empty;
            // Each round hashes the previous hex result, the hashed salt and str. Round one starts
            // from an empty string, so with 3 rounds the result is SHA256(h2 + salt + str).
            for (var i = 0; i < Util.Digest.stretchCount; i++)
            {
                hash = GetSHA256(hash + salt + str);
            }
            return hash;
        }

	    /// <summary>
	    /// sha256関数
	    /// </summary>
	    /// <param name="str">String.</param>
        public static string GetSHA256(string str)
        {
            var sha256 = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(str);
            var hash = sha256.ComputeHash(bytes);

            var hash_str=string.Empty;
            for(var i=0; i<hash.Length; i++)
            {
                // Two lowercase hex digits per byte give a 64-character string.
                hash_str += string.Format("{0:x2}", hash[i]);
            }

            return hash_str;
        }
    }
}
