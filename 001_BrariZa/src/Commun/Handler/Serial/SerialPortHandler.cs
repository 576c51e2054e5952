/*
 * Carries the CommunHandler contract over a serial port. Connect opens a SerialPort named by
 * info.Method at info.BaudRate with 8 data bits, one stop bit, no parity and no handshake, then
 * reports CON_OK or CON_FAILED to each listener. Incoming data is read on the port's event thread
 * under lockObj and passed whole to every listener, and Disconnect closes the port under the same
 * lock and announces DIS_CON. Send writes only while no read is in progress, judged by a flag
 * shared by all instances.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace BrariZa.Commun.Handler.Serial
{
    public class SerialPortHandler : CommunHandler
    {
        SerialPort serialPort;

        public ConnectInfo info { get; set; }

        /// <summary>
        /// 数据正在被接收时不发送数据，用于防止数据错乱
        /// </summary>
        static bool isRecvData = false;
        
        List<CommunHandlerListener> listeners = new List<CommunHandlerListener>();

        /// <summary>
        /// Serializes reading against the closing and nulling of serialPort in Restart and
        /// Disconnect.
        /// </summary>
        object lockObj = new object();

        protected Logger logger = LogManager.GetCurrentClassLogger();
        public SerialPortHandler(ConnectInfo info)
        {
            this.info = info;

        }
        public bool IsOpen()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                return true;
            }
            return false;
        }
        private void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            logger.Error("[ERROR]-[SerialPortHandler]" + e.ToString());
        }
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            isRecvData = true;
            lock (lockObj)
            {
                // The 50 ms pause lets the rest of a burst arrive, so one event usually delivers a
                // whole message instead of fragments.
                Thread.Sleep(50);
                // Restart and Disconnect close and null the port under this same lock, so the read
                // never overlaps that close.
                if (serialPort != null && serialPort.IsOpen)
                {
                    // All bytes buffered at this moment are read in one call and given unchanged
                    // to each listener.
                    int len = serialPort.BytesToRead;
                    if (len != 0)
                    {
                        byte[] r_buffer = new byte[len];
                        serialPort.Read(r_buffer, 0, len);
                        foreach (var l in listeners)
                        {
                            l.DataReceived(r_buffer, null);
                        }
                    }

                }
            }
            isRecvData = false;


        }

        private void Restart()
        {
            if (serialPort != null)
            {
                lock (lockObj)
                {
                    serialPort.Close();
                    Thread.Sleep(500);
                    serialPort = null;
                }

            }
            if (info != null)
            {
                // Makes up to three Connect attempts after the old port is closed and 500 ms have
                // passed, stopping at the first attempt that opens.
                int count = 3;
                while (count > 0)
                {
                    this.Connect();
                    if (serialPort.IsOpen)
                    {
                        break;
                    }
                    count--;
                }

            }

        }
        public void Connect()
        {
            if (info == null) return;
            // An already-open port is closed first, which also sends DIS_CON to listeners before
            // the new connection result.
            if (IsOpen())
            {
                Disconnect();
            }
            serialPort = new SerialPort();
            serialPort.PortName = info.Method;
            serialPort.BaudRate = info.BaudRate;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.Handshake = Handshake.None;

            serialPort.ReadBufferSize = 2048;    //设置输入缓存大小
            serialPort.WriteBufferSize = 2048;   //设置输出缓存大小
            // Threshold 1 raises DataReceived as soon as any byte arrives; the 50 ms wait in the
            // handler gathers the rest.
            serialPort.ReceivedBytesThreshold = 1;
            serialPort.DtrEnable = true;
            serialPort.RtsEnable = true;

            serialPort.DataReceived += SerialPort_DataReceived;
            serialPort.ErrorReceived += serialPort_ErrorReceived;
            ConnectEventArgs args = new ConnectEventArgs();
            string ex = "";
            // Open failures such as a missing or busy port are caught and logged, so Connect does
            // not throw for them; the outcome is read from IsOpen afterwards.
            try
            {
                if (!serialPort.IsOpen)
                {
                    serialPort.Open();
                }
            }
            catch (Exception e)
            {
                args.Connected = false;
                args.ExMsg = e.Message;
                ex = e.Message;
                logger.Error("[ERROR] -[SerialPortHandler]" + e.Message);
            }
            if (serialPort.IsOpen)
            {
                args.Connected = true;
                args.Method = info.Method;
            }

            foreach (CommunHandlerListener listener in listeners)
            {
                if (serialPort.IsOpen)
                {
                    listener.HandlerChanged(CommunHandlerEvent.CON_OK);
                }
                else
                {
                    listener.HandlerChanged(CommunHandlerEvent.CON_FAILED);
                }

            }

        }


        public void Disconnect()
        {
            lock (lockObj)
            {
                try
                {
                    if (serialPort != null && serialPort.IsOpen)
                    {
                        serialPort.Close();

                    }
                }
                catch (Exception e)
                {
                    logger.Error("[ERROR] -[SerialPortHandler]" + e.Message);
                }
                // DIS_CON is sent even when the port was already closed or never created, and
                // serialPort is nulled in every case.
                foreach (CommunHandlerListener listener in listeners)
                {
                    listener.HandlerChanged(CommunHandlerEvent.DIS_CON);
                }
                serialPort = null;
            }
        }

        public void Send(string devId, byte[] data)
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                if (data.Length > 0)
                {
                    // The loop body runs at most once: it writes when no read is in progress and
                    // otherwise drops the data without retrying.
                    while (!isRecvData)
                    {
                        serialPort.Write(data, 0, data.Length);
                        break;
                    }
                }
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
