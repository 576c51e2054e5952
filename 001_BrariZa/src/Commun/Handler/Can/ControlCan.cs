/*
 * Wraps the VCI functions of the native ControlCAN.dll for one CAN device, addressed by the
 * DevType, DevID and CanID of its CanDevice, which every call passes through. The expected
 * sequence is OpenCan, InitCAN, StartCan (which also sets the baud rate and clears the receive
 * buffer), then Transmit and Receive, and CloseCan or Dispose at the end. Managed CanConfig and
 * CanData objects are copied field by field into the VCI_INIT_CONFIG and VCI_CAN_OBJ structs that
 * the native calls marshal, and native results are judged only against Constants.STATUS_ERR. Most
 * methods throw ObjectDisposedException once Dispose has run; OpenCan, Receive, OnlyReceiveData,
 * HasReceive and CloseCan do not check.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace BrariZa.Commun.Handler.Can
{
    public class ControlCan
    {
        /// <summary>
        /// Largest number of frames requested per read; the constructor sets it to 100, the size of
        /// m_recObj.
        /// </summary>
        public uint MaxFrames { get; set; }
        public int ReceiveTimeout { get; set; }
        private CanDevice canDevice;
       #region DllImport
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_OpenDevice(UInt32 DevType, UInt32 DevIndex, UInt32 Reserved);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_CloseDevice(UInt32 DevType, UInt32 DevIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_StartCAN(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_ResetCAN(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_SetReference2(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex, UInt32 RefType, IntPtr pData);
        /// <summary>
        /// Array overload: the marshaller fills the [Out] array, and the returned count says how
        /// many leading entries hold received frames.
        /// </summary>
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Receive(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex, [Out] VCI_CAN_OBJ[] pReceive, UInt32 Len, Int32 WaitTime);

        /// <summary>
        /// Pointer overload used by OnlyReceiveData, where the caller allocates and frees the
        /// unmanaged frame buffer itself.
        /// </summary>
        [DllImport("ControlCAN.dll", CharSet = CharSet.Ansi)]
        private static extern uint VCI_Receive(uint DeviceType, uint DeviceInd, uint CANInd, IntPtr pReceive, uint Len, int WaitTime);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Transmit(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex, [In] VCI_CAN_OBJ[] pSend, UInt32 Len);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_InitCAN(uint DevType, uint DevIndex, uint CANIndex, ref VCI_INIT_CONFIG pInitConfig);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_GetReceiveNum(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_ClearBuffer(UInt32 DevType, UInt32 DevIndex, UInt32 CANIndex);
        #endregion
        #region Fields
        /// <summary>
        /// Native frame layout: the field order and the fixed 8-byte Data and 3-byte Reserved
        /// arrays must match the library's struct, so reordering or resizing fields breaks
        /// marshalling.
        /// </summary>
        struct VCI_CAN_OBJ
        {
            public uint ID;
            public uint TimeStamp;
            public byte TimeFlag;
            public byte SendType;
            public byte RemoteFlag;
            public byte ExternFlag;
            public byte DataLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Reserved;
        }

        /// <summary>
        /// Native init block filled by InitCAN from CanConfig; its field order defines the layout
        /// the library reads.
        /// </summary>
        struct VCI_INIT_CONFIG
        {
            public UInt32 AccCode;
            public UInt32 AccMask;
            public UInt32 Reserved;
            public byte Filter;
            public byte Timing0;
            public byte Timing1;
            public byte Mode;
        }

        struct VCI_FILTER_RECORD
        {
            public uint ExtFrame;
            public uint Start;
            public uint End;
        }
        #endregion

        /// <summary>
        /// 0 while live and 1 after Dispose; written with Interlocked.Exchange and read with
        /// Thread.VolatileRead so every thread sees the change.
        /// </summary>
        private int disposed = 0;
        /// <summary>
        /// Receive buffer reused by every Receive call, so the frames it holds are overwritten on
        /// the next read.
        /// </summary>
        private VCI_CAN_OBJ[] m_recObj = new VCI_CAN_OBJ[100];

        protected Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// ControlCan constructor
        /// </summary>
        /// <param name="canDevice">
        /// CAN device (type, index, channel, baud rate)
        /// </param>
        public ControlCan(CanDevice canDevice) 
        {
            MaxFrames = 100;
            this.canDevice = canDevice;
        }
        public bool OpenCan()
        {
            // The reserved argument is passed as 0; only STATUS_ERR counts as failure, and any
            // other return value is success.
            if (VCI_OpenDevice(canDevice.DevType, canDevice.DevID, 0) == Constants.STATUS_ERR)
            {
                Console.WriteLine("Failed to open CAN device");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 启动CAN
        /// </summary>
        /// <param name="canId">CAN通道,为0时使用设备当前通道</param>
        /// <exception cref="ObjectDisposedException"></exception>
        public bool StartCan(uint canId = 0)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            // A nonzero channel overwrites canDevice.CanID for this and every later call; 0 keeps
            // the current channel.
            if (canId != 0)
            {
                canDevice.CanID = canId;
            }
            // A failed baud-rate setting is only logged, and the channel is still started.
            if (!SetBaudRate(canDevice.BaudRate))
            {
                logger.Error("[ERROR]-[ControlCan] 波特率设置失败");
            }
            // After a successful start, the receive buffer is cleared so frames queued before the
            // start are not read; ClearBuffer's own result is ignored.
            if (VCI_StartCAN(canDevice.DevType, canDevice.DevID, canDevice.CanID) == Constants.STATUS_ERR)
            {
                return false;
            }
            else
            {
                //清空缓冲区
                ClearBuffer();
            }
            return true;
        }

        public bool ResetCan()
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            if (VCI_ResetCAN(canDevice.DevType, canDevice.DevID, canDevice.CanID) == Constants.STATUS_ERR)
            {
                return false;
            }
            return true;
        }

        public bool SetBaudRate(uint baudRate)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }
            // The baud rate is sent as an 11-byte block with reference type 0x10; bytes 5, 9 and
            // 10 vary with the rate, and the rest are fixed.
            UInt32 REF_TYPE = 0x10;
            byte[] baudRateBytes = new byte[11];
            for (int i = 0; i < 4; i++)
            {
                baudRateBytes[i] = 0;
            }
            baudRateBytes[4] = 1;
            // A rate other than the four listed leaves bytes 5, 9 and 10 at zero and still sends
            // the block.
            switch (baudRate)
            {
                case 1000000:
                    baudRateBytes[5] = 1;
                    baudRateBytes[9] = 4;
                    baudRateBytes[10] = 4;
                    break;
                case 500000:
                    baudRateBytes[5] = 2;
                    baudRateBytes[9] = 4;
                    baudRateBytes[10] = 4;
                    break;
                case 250000:
                    baudRateBytes[5] = 4;
                    baudRateBytes[9] = 4;
                    baudRateBytes[10] = 4;
                    break;
                case 125000:
                    baudRateBytes[5] = 8;
                    baudRateBytes[9] = 4;
                    baudRateBytes[10] = 4;
                    break;
            }
            baudRateBytes[6] = 0;
            baudRateBytes[7] = 1;
            baudRateBytes[8] = 7;

            // The block is copied into unmanaged memory for the call and freed in finally, whether
            // the call succeeds, fails or throws.
            IntPtr ptr = Marshal.AllocHGlobal(baudRateBytes.Length);
            Marshal.Copy(baudRateBytes, 0, ptr, baudRateBytes.Length);

            try
            {
                if (VCI_SetReference2(canDevice.DevType, canDevice.DevID, canDevice.CanID, REF_TYPE, ptr) == Constants.STATUS_ERR)
                {
                    logger.Error("[ERROR]-[ControlCan] Failed to set CAN baud rate");
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return true;
        }

        /// <summary>
        /// 设置工作模式
        /// </summary>
        public bool SetWorkingMode(byte modeId = 0)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            return true;
        }


        /// <summary>
        /// 设置CAN发送超时时间
        /// </summary>
        public bool SetSendTimeout(uint timeout = 2000)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }
            // The timeout is written as a 32-bit value (Marshal.SizeOf of a uint is 4) and passed
            // with reference type 4.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(timeout));
            try
            {
                Marshal.WriteInt32(ptr, (int)timeout);
                if (VCI_SetReference2(canDevice.DevType, canDevice.DevID, canDevice.CanID, 4, ptr) == Constants.STATUS_ERR)
                {
                    Console.WriteLine("Failed to set CAN send timeout");
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return true;
        }

        /// <summary>
        /// 发送can帧列表
        /// </summary>
        public bool Transmit(CanData[] frames)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }
            // Frames are converted in order and sent in one VCI_Transmit call; true means only
            // that the call did not return STATUS_ERR.
            int len = frames.Length;
            VCI_CAN_OBJ[] sendObjs = new VCI_CAN_OBJ[len];

            for (int i = 0; i < len; i++)
            {
                sendObjs[i] = new VCI_CAN_OBJ
                {
                    ID = frames[i].ID,
                    TimeFlag = frames[i].TimeFlag,
                    TimeStamp = frames[i].TimeStamp,
                    SendType = frames[i].SendType,
                    RemoteFlag = frames[i].RemoteFlag,
                    ExternFlag = frames[i].ExternFlag,
                    Data = frames[i].Data,
                    DataLen = frames[i].DataLen,
                    Reserved = frames[i].Reserved,
                };
            }

            return VCI_Transmit(canDevice.DevType, canDevice.DevID, canDevice.CanID, sendObjs, (uint)len) != Constants.STATUS_ERR;
        }

        /// <summary>
        /// 发送一个can帧
        /// </summary>
        public bool Transmit(CanData frame)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            // Single-frame form of the array overload, sending a one-element array through the
            // same native call.
            VCI_CAN_OBJ[] sendObjs = new VCI_CAN_OBJ[1];
            sendObjs[0] = new VCI_CAN_OBJ
            {
                ID = frame.ID,
                TimeFlag = frame.TimeFlag,
                TimeStamp = frame.TimeStamp,
                SendType = frame.SendType,
                RemoteFlag = frame.RemoteFlag,
                ExternFlag = frame.ExternFlag,
                Data = frame.Data,
                DataLen = frame.DataLen,
                Reserved = frame.Reserved
            };

            return VCI_Transmit(canDevice.DevType, canDevice.DevID, canDevice.CanID, sendObjs, (uint)sendObjs.Length) != Constants.STATUS_ERR;

        }

        /// <summary>
        /// 初始化
        /// </summary>
        public bool InitCAN(CanConfig config)
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            // Reserved widens from the byte in CanConfig to the 32-bit native field.
            VCI_INIT_CONFIG initConfig = new VCI_INIT_CONFIG
            {
                AccCode = config.AccCode,
                AccMask = config.AccMask,
                Mode = config.Mode,
                Filter = config.Filter,
                Timing0 = config.Timing0,
                Timing1 = config.Timing1,
                Reserved = config.Reserved
            };

            // On failure the receive buffer is cleared before false is returned.
            if (VCI_InitCAN(canDevice.DevType, canDevice.DevID, canDevice.CanID, ref initConfig) == Constants.STATUS_ERR)
            {
                ClearBuffer();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        public List<CanData> Receive()
        {
            // Waits up to 100 ms for at most MaxFrames frames, written into the shared m_recObj
            // buffer.
            uint count = VCI_Receive(canDevice.DevType, canDevice.DevID, canDevice.CanID, m_recObj, MaxFrames, 100);
            // A count larger than requested cannot come from a valid read, so it is treated as an
            // error and null is returned; zero gives an empty list.
            if (count > MaxFrames)
            {

                return null;
            }
            List<CanData> frames = new List<CanData>();
            for (int i = 0; i < count; i++)
            {
                VCI_CAN_OBJ obj = m_recObj[i];
                frames.Add(new CanData
                {
                    ID = obj.ID,
                    TimeFlag = obj.TimeFlag,
                    TimeStamp = obj.TimeStamp,
                    SendType = obj.SendType,
                    RemoteFlag = obj.RemoteFlag,
                    ExternFlag = obj.ExternFlag,
                    Data = obj.Data,
                    DataLen = obj.DataLen,
                    Reserved = obj.Reserved,
                });
            }
            return frames;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <returns>接收到的数据(十六进制文本)</returns>
        public string OnlyReceiveData()
        {
            // Asks how many frames are waiting first, so when none are, null is returned without
            // reading.
            uint count = VCI_GetReceiveNum(canDevice.DevType, canDevice.DevID, canDevice.CanID);
            if (count == 0) return null;
            uint len = (count > MaxFrames) ? MaxFrames : count;
            // The unmanaged buffer holds count frames, and the same count is the length passed to
            // VCI_Receive, so the read never exceeds the buffer.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VCI_CAN_OBJ)) * (int)count);
            string str = "";
            try
            {
                count = VCI_Receive(canDevice.DevType, canDevice.DevID, canDevice.CanID, ptr, count, 100);
                // Every frame contributes all 8 Data bytes regardless of DataLen, each as unpadded
                // lowercase hex after a space; bytes 0x0A and 0x10 become " a 10".
                for (int i = 0; i < count; i++)
                {

                    // Each frame is read at byte offset i times the struct size.
                    VCI_CAN_OBJ msg = (VCI_CAN_OBJ)Marshal.PtrToStructure(ptr + (i * Marshal.SizeOf(typeof(VCI_CAN_OBJ))), typeof(VCI_CAN_OBJ));
                    foreach (byte item in msg.Data)
                    {
                        str = str + " " + Convert.ToString(item, 16);

                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return str;
        }
        public List<CanData> _Receive()
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }
            // A fresh array is allocated on each call, unlike Receive, which fills the shared
            // m_recObj.
            VCI_CAN_OBJ[] canData = new VCI_CAN_OBJ[MaxFrames];
            // Waits up to 2000 ms, unlike Receive's 100 ms. Only the first count entries are
            // converted.
            uint count = VCI_Receive(canDevice.DevType, canDevice.DevID, canDevice.CanID, canData, (uint)canData.Length, 2000);

            VCI_CAN_OBJ[] destinationArray =new VCI_CAN_OBJ[count];
            Array.Copy(canData, destinationArray, (int)count);

            List<CanData> frames = new List<CanData>();
            foreach (VCI_CAN_OBJ msg in destinationArray)
            {
                frames.Add(new CanData
                {
                    ID = msg.ID,
                    TimeFlag = msg.TimeFlag,
                    TimeStamp = msg.TimeStamp,
                    SendType = msg.SendType,
                    RemoteFlag = msg.RemoteFlag,
                    ExternFlag = msg.ExternFlag,
                    Data = msg.Data,
                    DataLen = msg.DataLen,
                    Reserved = msg.Reserved,
                });
            }

            return frames;
        }

        /// <summary>
        /// 是否已经接收到数据
        /// </summary>
        public bool HasReceive()
        {
            // True when the device reports at least one pending frame; nothing is read.
            return VCI_GetReceiveNum(canDevice.DevType, canDevice.DevID, canDevice.CanID) != 0;
        }

        /// <summary>
        /// 清空CAN接收缓冲
        /// </summary>
        public bool ClearBuffer()
        {
            if (Thread.VolatileRead(ref disposed) != 0)
            {
                throw new ObjectDisposedException("CanDevice already disposed");
            }

            // Drops the frames waiting in the device's receive buffer for this channel.
            if (VCI_ClearBuffer(canDevice.DevType, canDevice.DevID, canDevice.CanID) == Constants.STATUS_ERR)
            {
                Console.WriteLine("Failed to clear can.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 释放CAN资源，一般情况下不建议调用
        /// </summary> 
        public bool CloseCan()
        {
            // Closes the whole device by type and index, which covers every channel. It does not
            // mark the object disposed, so later calls still reach the native library.
            if (VCI_CloseDevice(canDevice.DevType, canDevice.DevID) == Constants.STATUS_ERR)
            {
                return false;
            }
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first call close the device; later calls do
            // nothing, and from then on the checked methods throw ObjectDisposedException.
            if (Interlocked.Exchange(ref disposed, 1) == 0)
            {
                if (disposing)
                {
                    //关闭 CAN 设备
                    if (VCI_CloseDevice(canDevice.DevType, canDevice.DevID) == Constants.STATUS_ERR)
                    {
                        Console.WriteLine("Failed to close CAN device");
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
