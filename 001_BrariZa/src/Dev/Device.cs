/*
 * Holds what the program keeps about one board on a channel: its link and connection flag, a
 * last-activity stamp, identity fields and protocol details. FromEcho builds a new instance from a
 * decoded EchoData reply. It copies the identity, version and class fields from the reply, takes
 * the identifier and channel from its arguments, and marks the device connected with the current
 * time.
 */
using System;
using BrariZa.Ptcl;

namespace BrariZa.Dev
{
    public class Device
    {
        public String Name { get; set; }
        // 通道ID
        public String ChannelId { get; set; }

        // 通信连接状态
        public bool Connected { get; set; }

        // 设备活跃时间
        public long ActiveTime { get; set; }

        // 开发板ID
        public String DeviceId { get; set; }

        // 设备标识
        public String Identifier { get; set; }

        // 设备类型
        public int DevType { get; set; }

        // 设备SN号
        public String SN { get; set; }

        // 软件版本号
        public int SoftVer { get; set; }

        // 软件日期
        public String SoftDate { get; set; }

        // 设备类
        public int Cid0 { get; set; }

        // 设备类型
        public int Cid1 { get; set; }

        // 设备类型
        public int Cid2 { get; set; }

        //设备类型
        public int Cid3 { get; set; }

        // 使用协议
        public int Ptcl { get; set; }

        // 协议版本
        public int PtclVer { get; set; }

        // 设备状态，0离线 1在线 2运行 3充电 4放电 5平衡 6异常 7超温
        public int Status { get; set; }

        public static Device FromEcho(EchoData echo, String id, String chl_id)
        {
            Device device = new Device();
            // ActiveTime is in milliseconds, because DateTime ticks are 100 ns and dividing by
            // 10000 gives ms. FindDeviceTask subtracts it from the same clock to find out whether
            // the device has been silent for more than 3000 ms.
            device.ActiveTime = (DateTime.Now.Ticks / 10000);
            device.ChannelId = chl_id;
            device.DeviceId = echo.DeviceId;
            device.Identifier = id;
            device.Connected = true;
            device.SoftDate = echo.SoftDate;
            device.SN = echo.Sn;
            device.SoftVer = echo.SoftVer;
            device.Cid0 = echo.Cid0;
            device.Cid1 = echo.Cid1;
            device.Cid2 = echo.Cid2;
            device.Cid3 = echo.Cid3;
            device.DevType = echo.DevType;
            device.Ptcl = echo.Ptcl;
            device.PtclVer = echo.PtclVer;
            return device;
        }
        
    }
}
