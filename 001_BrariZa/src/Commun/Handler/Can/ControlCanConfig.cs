/*
 * Plain data holders: CanConfig carries the initialization values that ControlCan.InitCAN copies
 * into the native init block, and CanData carries one frame in the field set that Transmit and
 * Receive copy to and from the native frame struct. CardType and BaudRate each pair a display name
 * with a numeric value.
 */
using System;

namespace BrariZa.Commun.Handler.Can
{
    /// <summary>
    /// CAN配置信息
    /// </summary>
    public class CanConfig
    {
        public uint AccCode { get; set; }
        public uint AccMask { get; set; }
        public byte Reserved { get; set; }
        public byte Filter { get; set; }
        public byte Timing0 { get; set; }
        public byte Timing1 { get; set; }
        public byte Mode { get; set; }
    }

    public class CanData
    {
        public uint ID { get; set; }
        public uint TimeStamp { get; set; }
        public byte TimeFlag { get; set; }
        public byte SendType { get; set; }
        public byte RemoteFlag { get; set; }
        public byte ExternFlag { get; set; }
        public byte DataLen { get; set; }
        public byte[] Data { get; set; }
        public byte[] Reserved { get; set; }
    }
    [Serializable]
    public class CardType
    {
        public String TypeName { get; set; }
        public uint TypeId { get; set; }
    }
    [Serializable]
    public class BaudRate
    {
        public String RateName { get; set; }
        public uint RateValue { get; set; }
    }
}
