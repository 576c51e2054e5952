/*
 * Licence record bound to one board. It holds MCU identifiers, board ID, SN, owning user and
 * organisation, activation time and version, status, battery type and device type. ToBytes returns
 * an empty array whatever versions are passed.
 */
using System;

namespace BrariZa.Ptcl
{
    public class License : Payload
    {
        // id
        public long Id { get; set; }

        // MCU N
        public String McuId { get; set; }

        // MCU 0
        public int McuId0 { get; set; }

        // MCU 1
        public int McuId1 { get; set; }

        // MCU 2
        public int McuId2 { get; set; }

        // 开发板id
        public String DeviceId { get; set; }

        // ESN
        public String Sn { get; set; }

        // 用户编码
        public String UserId { get; set; }

        // 启用时间
        public DateTime DateTime { get; set; }

        // 启用版本
        public String Version { get; set; }

        // 证书状态
        public int Status { get; set; }

        // 电池类型
        public int CellType { get; set; }

        // 用户组织
        public String OrgCode { get; set; }

        // 设备类型
        public int DeviceType { get; set; }

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return new byte[0];
        }

    }
}
