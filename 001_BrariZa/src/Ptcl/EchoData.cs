/*
 * Decoded identity reply from a device: type, software version and date, board ID, SN, class codes
 * and protocol details. Device.FromEcho copies these fields into a Device record, and ToBytes
 * returns an empty array.
 */
using System;

namespace BrariZa.Ptcl
{
    public class EchoData : Payload
    {
        // 设备类型
        public int DevType { get; set; }

        // 软件版本号
        public int SoftVer { get; set; }

        // 软件编译日期
        public String SoftDate { get; set; }

        // 开发板ID
        public String DeviceId { get; set; }

        // 加密码验证码
        public int DialCode { get; set; }

        // 固定值0x25
        public int Cid0 { get; set; }
 
        // 设备类型， 1普通设备，2绝缘测试仪
        public int Cid1 { get; set; }

        // 类型--2绝缘设备  其它忽略
        public int Cid2 { get; set; }

        // 类型--2绝缘设备  其它忽略
        public int Cid3 { get; set; }

        // 设备SN
        public String Sn { get; set; }

        // 协议
        public int Ptcl { get; set; }

        // 协议版本号
        public int PtclVer { get; set; }

        /// <summary>
        /// Returns false when Sn or DeviceId is null, or when either is exactly its all-zero string
        /// (16 and 12 characters). Any other pair is accepted, including wrong lengths.
        /// </summary>
        public bool IsSn()
        {
            if (Sn == null ||
                DeviceId == null ||
               Sn == "0000000000000000" ||
               DeviceId == "000000000000")
            {
                return false;
            }
            return true;
        }

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return new byte[0];
        }
    }
}
