/*
 * Drives a CAN adapter through ControlCan as a CommunHandler. Connect opens the device, builds or
 * reuses a CanConfig, initializes and starts the channel, and reports CON_OK or CON_FAILED to
 * every registered listener. Once the channel is started, a 100 ms timer polls ControlCan.Receive,
 * joins the data bytes of all frames from one poll into a single array and hands it to each
 * listener's DataReceived. Send works the other way, cutting a payload into frames of up to 8
 * bytes with an ID chosen from CanIdMode and the device id string. Disconnect closes the device
 * and stops the timer, and Restart reconnects with the parameters kept in canDevice, so it only
 * acts after a first Connect.
 */
using System;
using System.Collections.Generic;
using BrariZa.System;
using BrariZa.Util;
using BrariZa.JsonModel;

namespace BrariZa.Commun.Handler.Can
{
    public class CanBusHandler : CommunHandler
    {
        /// <summary>
        /// Polling timer created on the first successful start and disposed by Disconnect; while it
        /// exists, a later Connect reuses it instead of creating another.
        /// </summary>
        global::System.Timers.Timer timer;
        /// <summary>
        /// Parameters of the last Connect, which Restart reads back to reconnect.
        /// </summary>
        CanDevice canDevice;
        /// <summary>
        /// Connection settings from the constructor; the public Connect() casts its CAN fields to
        /// the unsigned values the private overload takes.
        /// </summary>
        ConnectInfo info;
        /// <summary>
        /// can总线打开状态
        /// </summary>
        bool m_bOpen = false;

        /// <summary>
        /// Replaced by a new ControlCan on every Connect and null until the first one, which
        /// Restart and Disconnect test for.
        /// </summary>
        ControlCan ctrlCan = null;

        List<CommunHandlerListener> listeners = new List<CommunHandlerListener>();

        /// <summary>
        /// CAN标识符(扩展帧，标准帧)
        /// </summary>
        public int CanIdMode { get; set; }

        public CanBusHandler(ConnectInfo connectInfo)
        {
            // New handlers send extended frames until CanIdMode is changed; the value is written
            // straight into each frame's ExternFlag.
            CanIdMode = (int)CanIdModeData.ExtendedFrame;
            this.info = connectInfo;
        }

        private void Connect(uint devType, UInt32 devId, UInt32 canId, UInt32 baudRate)
        {
            // Each connect builds a fresh device and wrapper; if a previous connection is still
            // marked open, it is closed through the new wrapper, which addresses the same device
            // type and index, before reopening.
            canDevice = new CanDevice(devType, devId, baudRate, 2000, canId);
            ctrlCan = new ControlCan(canDevice);
            if (m_bOpen)
            {
                ctrlCan.CloseCan();
                m_bOpen = false;
            }
            m_bOpen = ctrlCan.OpenCan();

            bool isSuccess = false;
            if (m_bOpen)
            {
                // A CanConfig assigned from outside is used unchanged. Defaults are built only
                // when none is set, and once built they stay for later reconnects even if the baud
                // rate changes.
                if (CanConfig == null)
                {
                    CanConfig = new CanConfig();
                    // The acceptance code and mask depend on the application mode read from
                    // SystemConfig.
                    if (SystemConfig.Ins().AppMode == AppModeEnum.Single)
                    {
                        CanConfig.AccCode = 0x02B2;
                        CanConfig.AccMask = 0xFFFFFFFF;
                    }
                    else
                    {
                        CanConfig.AccCode = 0x00001590;
                        CanConfig.AccMask = 0xFFFF8007;
                    }

                    // Timing1 defaults to 0x1C and Timing0 is picked per baud rate; 1 Mbit/s also
                    // overrides Timing1, and any other rate leaves Timing0 at its default of 0.
                    CanConfig.Timing1 = 0x1C;
                    if (baudRate == 125000)
                    {
                        CanConfig.Timing0 = 0x03;
                    }
                    else if (baudRate == 250000)
                    {
                        CanConfig.Timing0 = 0x01;
                    }
                    else if (baudRate == 500000)
                    {
                        CanConfig.Timing0 = 0x0;
                    }
                    else if (baudRate == 1000000)
                    {
                        CanConfig.Timing0 = 0x0;
                        CanConfig.Timing1 = 0x14;
                    }
                    //根据ACC_CODE和ACC_MASK的设定值，设定验收滤波方式：
                    //0表示双滤波。 1表示单滤波。
                    //双滤波，验收时，帧ID的高11位与ACC_CODE的高11位相同，并且同时帧ID的第13位与ACC_CODE的第13位相同，
                    //或者帧ID的高11位与ACC_MASK的高11位相同，并且同时帧ID的第13位与ACC_MASK的第13位相同，则当前接收的CAN帧可以被接收。
                    //单滤波，验收时，帧ID的所有位与ACC_CODE和ACC_MASK的设定值按位对应比较，
                    //只有当前帧ID全部位的值与ACC_CODE对应位的值相同，而且ACC_MASK对应位位无关位
                    //，则当前接收的CAN帧可以被接收。如ACC_CODE为0x01010101，ACC_MASK为0x00000000，
                    //则当前接收的CAN帧的帧ID只有为0x01010101时才可以被接收；
                    //如ACC_CODE为0x01010101，ACC_MASK为0x00000301，则当前接收的CAN帧的第一个字节的最高6位、第二个字节的最低两位、
                    //第三个字节的最高6位、第四个字节的最低两位可以为任意值，其余位必须为0x01010101，满足上述位条件的CAN帧可被接收。
                    CanConfig.Filter = 1;

                    //正常模式
                    CanConfig.Mode = 0;

                    CanConfig.Reserved = 0;
                }

                // Success needs open, init and start all to pass; a failure at any step leaves
                // isSuccess false and listeners get CON_FAILED, though m_bOpen can still be true
                // when only init or start failed.
                if (ctrlCan.InitCAN(CanConfig))
                {
                    if (ctrlCan.StartCan())
                    {
                        isSuccess = true;
                        if (timer == null)
                        {
                            timer = new global::System.Timers.Timer();
                            timer.Enabled = true;
                            timer.Interval = 100; //执行间隔时间,单位为毫秒[改值可以按需要修改]
                            timer.Start();
                            timer.Elapsed += new global::System.Timers.ElapsedEventHandler(timer_Elapsed);
                        }

                    }
                }
            }

            foreach (CommunHandlerListener listener in listeners)
            {
                if (isSuccess)
                {
                    listener.HandlerChanged(CommunHandlerEvent.CON_OK);
                }
                else
                {
                    listener.HandlerChanged(CommunHandlerEvent.CON_FAILED);
                }

            }
        }
        /// <summary>
        /// Runs on a thread-pool thread every 100 ms. Frames from one poll are packed back to back
        /// using only their first DataLen bytes, so frames of 8, 8 and 3 bytes give one 19-byte
        /// array.
        /// </summary>
        private void timer_Elapsed(object sender, global::System.Timers.ElapsedEventArgs e)
        {
            byte[] buffer = new byte[500];
            int index = 0;
            List<CanData> data = ctrlCan.Receive();
            // Receive returns null on a read error and an empty list when no frames arrived; both
            // cases skip delivery.
            if (data != null && data.Count > 0)
            {

                foreach (CanData msgObj in data)
                {

                    // The combined payload must stay under 500 bytes; if a frame would reach that
                    // limit, the whole poll's data is dropped and no listener is called.
                    if (index + msgObj.DataLen < buffer.Length)
                    {
                        Array.Copy(msgObj.Data, 0, buffer, index, msgObj.DataLen);
                        index += msgObj.DataLen;
                    }
                    else
                    {
                        return;
                    }

                }
                byte[] buf = new byte[index];
                Array.Copy(buffer, 0, buf, 0, index);
                foreach (var l in listeners)
                {
                    l.DataReceived(buf, null);
                }
            }
        }

        /// <summary>
        /// Does nothing before the first Connect; afterwards it reopens with the stored device
        /// type, index, channel and baud rate, and the CanConfig kept in the property.
        /// </summary>
        public void Restart()
        {

            if (ctrlCan != null && canDevice != null)
            {
                Connect(canDevice.DevType, canDevice.DevID, canDevice.CanID, canDevice.BaudRate);

            }
        }

        /// <summary>
        /// When set before Connect it replaces the built-in defaults; InitCAN receives it on every
        /// connect.
        /// </summary>
        public CanConfig CanConfig { get; set; }
        internal bool IsOpen()
        {
            return m_bOpen;
        }

        public void Connect()
        {

            Connect((uint)info.CanDevType, (uint)info.CanDevId, (uint)info.CanId, (uint)info.BaudRate);

        }

        /// <summary>
        /// Acts only while open; if CloseCan fails, m_bOpen stays true, the timer keeps polling and
        /// no listener is told.
        /// </summary>
        public void Disconnect()
        {
            if (m_bOpen && ctrlCan != null)
            {
                ConnectEventArgs args = new ConnectEventArgs();
                if (ctrlCan.CloseCan())
                {
                    m_bOpen = false;
                    args.Connected = false;
                    args.ExMsg = "关闭成功";

                    if (timer != null)
                    {
                        timer.Stop();
                        timer.Dispose();
                        timer = null;
                    }
                    foreach (CommunHandlerListener listener in listeners)
                    {
                        listener.HandlerChanged(CommunHandlerEvent.DIS_CON);
                    }
                }
                else
                {
                    args.Connected = true;
                    args.ExMsg = "关闭失败";
                }
            }
        }

        /// <summary>
        /// Splits data into frames of at most 8 bytes and transmits them in one call while the bus
        /// is open; when it is closed, the data is discarded without notice.
        /// </summary>
        public void Send(string devId, byte[] data)
        {
            int length = data.Length;
            int canId = -1;

            // A device id of one or two characters is parsed as hex, and its first byte, masked to
            // 0..255, becomes the low byte of the extended ID; null or longer strings keep canId
            // at -1 and the fixed ID.
            if (devId != null)
            {
                if (devId.Length < 3)
                {
                    byte[] temp = ByteHexUtil.HexString2Bytes(devId);
                    canId = temp[0] & 0XFF;
                }

            }
            if (m_bOpen)
            {

                // Worked example: 20 bytes gives count = floor(20/8)+1 = 3, and the loop fills
                // frames of 8, 8 and 4 bytes.
                int count = (int)Math.Floor((float)length / 8) + 1;
                int index = 0;
                int curLen = 0;
                CanData[] canDatas = new CanData[count];
                for (int i = 0; i < count; i++)
                {
                    CanData canData = new CanData();
                    canData.RemoteFlag = 0x0;
                    //0为标准帧，1为扩展帧
                    canData.ExternFlag = (byte)CanIdMode;
                    //0为正常发送，1为单次发送，2为自发自收,3为单次自发自收
                    canData.SendType = 1;
                    // Standard frames always use ID 0x0f; extended frames use 0x185305A1 without a
                    // device id, or 0x18530400 ORed with it, so canId 0x2A gives 0x1853042A.
                    if (CanIdMode == (int)CanIdModeData.StandardFrame)
                    {
                        canData.ID = 0x0f;
                    }
                    else
                    {
                        if (canId == -1)
                        {
                            canData.ID = 0x185305A1;
                        }
                        else
                        {
                            canData.ID = (uint)(0x18530400 | canId);
                        }
                    }

                    // A full 8 bytes is taken only while more than 8 remain, so the remainder goes
                    // into the last frame.
                    if (index + 8 < length)
                    {
                        curLen = 8;
                    }
                    else
                    {
                        curLen = length - index;
                    }
                    canData.DataLen = Convert.ToByte(curLen);

                    // The data array is always 8 bytes to match the fixed-size native frame field;
                    // only the first DataLen bytes carry payload.
                    canData.Data = new byte[8];
                    Array.Copy(data, index, canData.Data, 0, curLen);
                    index += curLen;

                    canDatas[i] = canData;
                }
                ctrlCan.Transmit(canDatas);
            }

        }

        /// <summary>
        /// The same listener instance is registered once; repeated calls are ignored.
        /// </summary>
        public void AddListener(CommunHandlerListener listener)
        {
            foreach (CommunHandlerListener handler in listeners)
            {
                if (listener == handler)
                {
                    return;
                }
            }
            listeners.Add(listener);
        }
    }
}
