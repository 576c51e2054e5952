/*
 * Builds a string of numCount decimal digits from cryptographic random bytes; a count of zero or
 * less returns an empty string.
 */
using System.Security.Cryptography;

namespace BrariZa.Util
{
    public class RandomCodeUtil
    {
        /// <summary>
        /// 随机数生成
        /// </summary>
        /// <param name="numCount">随机数个数</param>
        /// <returns></returns>
        public static string GetRandomNum(int numCount)
        {
            var sb = new global::System.Text.StringBuilder();
            using (var ran = new RNGCryptoServiceProvider())
            {
                byte[] one = new byte[1];
                for (int i = 0; i < numCount; i++)
                {
                    do
                    {
                        ran.GetBytes(one);
                    } while (one[0] >= 250);
                    int num = one[0] % 10;
                    sb.Append(num);
                }
            }
            return sb.ToString();
        }
    }
}
