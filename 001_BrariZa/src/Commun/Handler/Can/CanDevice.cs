using System;

namespace BrariZa.Commun.Handler.Can
{
    /// <summary>
    /// One adapter channel as the driver's calls address it: device type, device index, CAN channel
    /// and baud rate.
    /// </summary>
    public class CanDevice
    {
        public CanDevice(uint devType, UInt32 devId, UInt32 baudRate, int sendTimeout, UInt32 canId)
        {
            DevType = devType;
            DevID = devId;
            BaudRate = baudRate;
            SendTimeout = sendTimeout;
            CanID = canId;
        }

        public uint DevType { get; }
        public UInt32 DevID { get; }
        public UInt32 CanID { get; set; }
        public UInt32 BaudRate { get; }
        public int SendTimeout { get; }
    }

    /// <summary>
    /// CAN标识符: 0为标准帧，1为扩展帧
    /// </summary>
    public enum CanIdModeData
    {
        StandardFrame = 0,
        ExtendedFrame = 1
    }

    public static class Constants
    {
        /// <summary>
        /// The driver's calls return 1 for success and 0 for failure.
        /// </summary>
        public const uint STATUS_ERR = 0;
    }
}
