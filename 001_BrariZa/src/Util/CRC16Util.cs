/*
 * Computes the CRC-16/Modbus checksum: the register starts at 0xFFFF, each byte is XORed into its
 * low bits, and it is shifted right eight times, XORing in 0xA001 whenever the bit shifted out is
 * 1. The single-byte overload wraps its byte in an array and calls the array version.
 */
namespace BrariZa.Util
{
    public class CRC16Util
    {
        #region Modbus数据校验
        /// <summary>
        /// Cyclical Redundancy Check
        /// </summary>
        /// <param name="data">信息</param>
        /// <returns></returns>
        public static int getCrc16Modbus(byte[] data)
        {
            int i, v, xda;            // byte counters
            xda = 0xA001;
            int wcrc = 0xFFFF;                //初始值
            // An empty array returns 0, not the initial value 0xFFFF.
            if (data.Length == 0)
            {
                return 0;
            }
            int size = data.Length;
            for (i = 0; i < size; i++)
            {
                wcrc ^= data[i];
                for (v = 0; v < 8; v++)    // 0...7,每8位和0xA001异或，使得多项式固定为0xA001
                {
                    if ((wcrc & 0x0001) != 0)
                    {
                        wcrc >>= 1;
                        wcrc ^= xda;
                    }
                    else
                    {
                        wcrc >>= 1;
                    }
                }
   
            }
            // Only the low 16 bits can be set, because the register starts at 0xFFFF and is only
            // shifted right and XORed with 0xA001.
            return wcrc;
        }

        public static int getCrc16Modbus(byte aByte)
        {
            byte[] buffer = { aByte };
            return getCrc16Modbus(buffer);
        }
        #endregion
    }
}
