/*
 * Converts between hex text and byte arrays and decodes bytes as ASCII. HexString2Bytes only
 * forwards to HexStringToByteArray, and the methods share no state.
 */
using System;
using System.Text;

namespace BrariZa.Util
{
    public class ByteHexUtil
    {
        /// <summary>
        /// 16进制字符串转字节数组，null返回null
        /// </summary>
        public static byte[] HexString2Bytes(string hex)
        {
            return HexStringToByteArray(hex);
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex == null)
            {
                return null;
            }
            // Spaces are removed first, so "0A 1B" and "0A1B" both give { 0x0A, 0x1B }. An odd
            // trailing digit is dropped by the halved length, and a non-hex pair makes
            // Convert.ToByte throw.
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// 字节数组转大写16进制字符串，无分隔符
        /// </summary>
        public static string ByteArrayToHexString(byte[] data)
        {
            // data must not be null; each byte becomes two digits, so { 0x0A, 0xFF } gives "0AFF".
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 字节数组转ASCII字符串
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            // Trailing NUL characters are cut, so { 0x41, 0x42, 0, 0 } gives "AB".
            return Encoding.ASCII.GetString(data).TrimEnd('\0');
        }
    }
}
