/*
 * Hashes the UTF-8 bytes of a string with MD5 or SHA-256 and returns the digest as lowercase hex,
 * two characters per byte. MD5 therefore yields 32 characters and SHA-256 yields 64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrariZa.Util
{
    public class DigestUtils
    {
        /// <summary>
        /// md5后返回16进制字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String Md5Hex(String data)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // A null string throws ArgumentNullException from Encoding.GetBytes.
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // The "x2" format already produces lowercase, so ToLower leaves it unchanged.
                sb.Append(b.ToString("x2").ToLower());
            }
            return sb.ToString();
        }

        public static string Sha256Hex(string data)
        {
            byte[] textBytes = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(data));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < textBytes.Length; i++)
            {
                sb.Append(textBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
