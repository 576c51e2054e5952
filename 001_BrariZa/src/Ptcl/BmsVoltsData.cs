/*
 * Per-cell voltage list for one battery unit, with its read time; ToBytes ignores its arguments
 * and returns an empty array.
 */
using System;
using System.Collections.Generic;

namespace BrariZa.Ptcl
{
    public class BmsVoltsData : Payload
    {
        // BMS ID
        public String BmsId { get; set; }

        // 单体电压
        public List<int> Volt { get; set; }

        // 读取时间
        public DateTime DataTime { get; set; }

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return new byte[0];
        }
    }
}
