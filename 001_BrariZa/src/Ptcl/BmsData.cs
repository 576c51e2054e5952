/*
 * Decoded status snapshot from a battery management unit: pack voltage, current, capacity, cycle,
 * protection and restart counts, MOS switch states, balancing, temperatures and run status. It
 * only carries values, and ToBytes yields nothing, so it cannot be serialised for sending.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace BrariZa.Ptcl
{
    public class BmsData : Payload
    {
        // BMS ID
        public String BmsId { get; set; }

        // 整组电压
        public int Volt { get; set; }

        // 电流
        public int Electric { get; set; }

        // 剩余容量
        public int ResCap { get; set; }

        // 健康SOC
        public int Soc { get; set; }

        // 云端锁定
        public int CloudLock { get; set; }

        // 循环次数
        public int LoopCount { get; set; }

        public int BunchCount { get; set; }

        // 平衡
        public int BalanceRaw { get; set; }

        public int[] BalanceStatus { get; set; }

        // 保护状态标志
        public ProtectStatus ProtectStatus { get; set; }
        
        // 充电Mos
        public Boolean ChgMos { get; set; }

        // 放电Mos
        public Boolean DsgMos { get; set; }

        // 电池序列
        public Boolean SnOk { get; set; }

        // 有负载
        public Boolean HasLoad { get; set; }

        // 运行状态
        public int RunStatus { get; set; }

        // 温度数目可变，默认是8
        public int NtcCount { get; set; }

        /// <summary>
        /// Signed 16-bit temperature readings. Their count is expected to match NtcCount, but
        /// nothing in this class checks that.
        /// </summary>
        public List<short> NtcItems { get; set; }

        // 数据时间
        public DateTime DataTime { get; set; }

        // 保护次数
        public int ProtectCount { get; set; }

        //重启次数
        public int RestartCount { get; set; }

        // 温度状态
        public TempStatus TempStatus { get; set; }

        /// <summary>
        /// Ignores both version arguments and always returns an empty array.
        /// </summary>
        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return new byte[0];
        }
    }
}
