/*
 * Returns a machine identifier: the WMI Win32_Processor ProcessorId on Windows NT, and the machine
 * name on other platforms.
 */
using System;
using System.Management;

namespace BrariZa.Util
{
    public class PCSystemInfo
    {
        /// <summary>
        /// 获取CPU序列号；没有WMI的平台返回机器名
        /// </summary>
        public static string GetCpuID()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return Environment.MachineName;
            }
            string cpuId = "";
            using (ManagementClass mc = new ManagementClass("Win32_Processor"))
            {
                // With several processors each pass overwrites cpuId, so the last instance's id is
                // returned; with none the empty string stays.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    cpuId = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            return cpuId;
        }
    }
}
