/*
 * Drives the connect button and its pickers for reaching a device over USB-CAN or a serial port.
 * The method list starts as UsbCan, and a timer rebuilds it every two seconds from the serial port
 * names; choosing a method swaps the baud-rate list and its default. The connect command finds or
 * creates a channel on the shared CommunBus, keyed by method and rate, and opens or closes it. The
 * start_connect flag marks an open that is still in progress. ConnectChanged then sets the colour,
 * label, progress bar and CanChange from bus status events.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using Timer = System.Timers.Timer;
using BrariZa.Commun;
using BrariZa.Common;
using BrariZa.System;
using BrariZa.Dev;
using TeView.Common;
using BrariZa.Handler;
using System.Windows.Input;
using BrariZa.Commun.Handler.Can;
using BrariZa.Commun.Channel;
using TeView.ViewModel.Base;
using BrariZa.JsonModel;
using BrariZa.Ptcl;
using TeView.View;
using BrariZa.Commun.Handler.Serial;
using BrariZa.Commun.Handler;

namespace TeView.ViewModel.Framework
{
    public class ConnectDeviceVm : CommunBusVm
    {
        /// <summary>
        /// CAN rate labels offered when UsbCan is chosen; CreateChannel turns them into bit rates.
        /// </summary>
        private List<string> _canRate = null;

        /// <summary>
        /// Serial rate labels; they are parsed as plain integers when a serial channel is created.
        /// </summary>
        private List<string> _serialRate = null;

        //定时器，每两秒刷新串口
        private Timer timer;

        /// <summary>
        /// Set when Open is called and cleared when the bus reports the channel closed or failed,
        /// or when the user cancels. A click while it is set closes the channel instead of opening
        /// it again.
        /// </summary>
        private bool start_connect = false;
        private EchoData lastEchoData = null;

        public ConnectDeviceVm() : base()
        {
            this.Method = new List<string> { "UsbCan"};
            _canRate = new List<string> { "125K", "250K", "500K", "1000K" };
            _serialRate = new List<string> { "9600", "38400", "115200"};

            timer = new Timer();
            // Must come after the rate lists exist, because the CurrentMethod setter assigns
            // _canRate to BaudRate and selects "500K".
            this.CurrentMethod = "UsbCan";
            
            timer.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件
            timer.AutoReset = true;//一直执行(true)，还是执行一次(false)
            timer.Interval = 2000; // 间隔时间（ms）
            timer.Start();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Elapsed runs
            // off the UI thread.
            timer.Elapsed += Timer_Elapsed; //到达时间的时候执行事件

            Clear();

        }

        /// <summary>
        /// Puts the button back to its disconnected look and unlocks the pickers; the constructor
        /// and the close and lost-device events use it.
        /// </summary>
        public void Clear()
        {
            this.ConnectColor = ColorUtil.OffColor;
            this.ConnectText = ResourcesHelper.GetResource("btn_connect_dev");
            this.ConnectTipText = ResourcesHelper.GetResource("tip_connect_dev");
            ShowProgress = false;
            this.CanChange = true;

        }
        /// <summary>
        /// Rebuilds the method list from UsbCan plus every serial port now present, and keeps the
        /// current method listed even after its port disappears so the selection stays valid. For
        /// example, a current "COM3" with only COM1 present gives UsbCan, COM1, COM3. Only Method
        /// is replaced, so the chosen rate is not reset.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //后台线程刷新
            List<string> methods = new List<string>();

            methods.Add("UsbCan");
            string[] ports = SerialPort.GetPortNames();
           
            bool isExist = false;
            if(this.CurrentMethod == "UsbCan")
            {
                isExist = true;
            }
            foreach (var portName in ports)
            {
                methods.Add(portName);
                if (portName == this.CurrentMethod)
                {
                    isExist = true;
                }
            }
            if(!isExist)
            {
                methods.Add(this.CurrentMethod);
            }

            this.Method = methods;
        }

        //是否显示等待条
        public bool ShowProgress { get => Get<bool>(); set => Set(value); }
        //连接按钮命令

        public ICommand ConnectDeviceCmd
        {
            get
            {
                // Cmd() is asked first, and RegCmd runs only when it gives null. RegCmd also takes
                // a 300 ms TimeSpan, a flag, and an error handler that hides the progress bar and
                // logs.
                return Cmd() ??
                    this.RegCmd(
                        () =>
                        {
                            // The channel id joins method and rate, for example "UsbCan_500K" or
                            // "COM3_9600", so each pair maps to one channel on the bus; both
                            // branches build it the same way.
                            string channelId = null;
                            if (CurrentMethod == "UsbCan")
                            {
                                channelId = CurrentMethod + "_" + CurrentBaudRate;
                            }
                            else
                            {
                                channelId = CurrentMethod + "_" + CurrentBaudRate;
                            }
                            // Reuses a channel already registered under that id; a new one is
                            // created and added to the bus only on first use.
                            CommunChannel ch = SystemContext.CommunBus.GetChannel(channelId);
                            if (ch == null)
                            {
                                ch = this.CreateChannel(channelId, CurrentMethod, CurrentBaudRate);
                                
                                SystemContext.CommunBus.AddChannel(ch);
                            }

                            // If the channel is open, this click disconnects: the UI is reset, the
                            // pending flag cleared and the channel closed.
                            if (ch.Status == ChannelStatus.OPEND)
                            {
                                this.ConnectTipText = ResourcesHelper.GetResource("tip_connect_dev");
                                ShowProgress = false;
                                this.ConnectColor = ColorUtil.OffColor;
                                this.ConnectText = ResourcesHelper.GetResource("btn_connect_dev");
                                start_connect = false;
                                ch.Close();
                                this.CanChange = true;
                            }
                            else
                            {
                                // The channel is not open and no open is pending, so this click
                                // starts one. It shows the progress bar and locks the pickers
                                // until the bus reports a result.
                                if (!start_connect)
                                {
                                    this.ConnectTipText = ResourcesHelper.GetResource("tip_disconnect_dev");
                                    ShowProgress = true;
                                    start_connect = true;
                                    this.CanChange = false;
                                    ch.Open();
                                }
                                else
                                {
                                    // The channel is not open but an open is pending, so this
                                    // click cancels it by closing the channel and restoring the
                                    // disconnected state.
                                    this.ConnectTipText = ResourcesHelper.GetResource("tip_connect_dev");
                                    ShowProgress = false;
                                    this.ConnectColor = ColorUtil.OffColor;
                                    this.ConnectText = ResourcesHelper.GetResource("btn_connect_dev");
                                    start_connect = false;
                                    ch.Close();
                                    this.CanChange = true;
                                }
                            }
                        },
                        TimeSpan.FromMilliseconds(300),
                        true,
                        ex =>
                        {
                            ShowProgress = false;
                            logger.Error("[ERROR] " + ex);
                        });
            }
        }
        
        /// <summary>
        /// Builds a CAN channel for UsbCan and a serial channel for any other method, which is then
        /// taken as a port name.
        /// </summary>
        private CommunChannel CreateChannel(string channelId, string method, string baudRate)
        {
            CommunChannel ch = null;

            //for Can
            if (method == "UsbCan")
            {
                // Maps the CAN label to bit/s, for example "250K" gives 250000; an unknown label
                // falls back to 125000. It reads CurrentBaudRate, which at its only call is the
                // value passed as baudRate.
                int rate = 125000;
                if (this.CurrentBaudRate == "125K")
                {
                    rate = 125000;
                }
                else if (this.CurrentBaudRate == "250K")
                {
                    rate = 250000;
                }
                else if (this.CurrentBaudRate == "500K")
                {
                    rate = 500000;
                }
                else if (this.CurrentBaudRate == "1000K")
                {
                    rate = 1000000;
                }

                ConnectInfo con = new ConnectInfo();
                con.Method = method;
                con.BaudRate = rate;

                con.CanDevType = 4;
                con.CanDevId =  0;
                con.CanId = 0;

                CanBusHandler handler = new CanBusHandler(con);

                ch = new CanbusChannel(channelId, handler);
            }
            else
            {
                // Int32.Parse throws on a label that is not a plain number, such as the CAN
                // "500K"; the serial rate list holds only numbers.
                int rate = Int32.Parse(baudRate);

                ConnectInfo con = new ConnectInfo();
                con.Name = method;
                con.Method = method;
                con.BaudRate = rate;

                SerialPortHandler handler = new SerialPortHandler(con);

                ch = new SerialPortChannel(channelId, handler);
            }
            return ch;
        }

        //串口方式
        public string CurrentMethod { get => Get<string>(); set { Set(value); if (value == "UsbCan") { this.BaudRate = _canRate; CurrentBaudRate = "500K"; } else { this.BaudRate = _serialRate; CurrentBaudRate = "9600"; } } }
        public List<string> Method { get => Get<List<string>>(); set => Set(value); }
        //波特率率
        public string CurrentBaudRate { get => Get<string>(); set => Set(value); }
        public List<string> BaudRate { get => Get<List<string>>(); set => Set(value); }


        public string ConnectText { get => Get<string>(); set => Set(value); }
        public string ConnectTipText { get => Get<string>(); set => Set(value); }

        public string ConnectColor { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Cleared while a connection is pending or open, and set again whenever the UI returns to
        /// the disconnected state.
        /// </summary>
        public bool CanChange { get => Get<bool>(); set => Set(value); }

        public bool IsExtCanId
        {
            get;
            set;
        }


        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
           
        }

        /// <summary>
        /// Maps bus status events to the button state; events of other kinds leave it untouched.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            if(busStatus == CommunBusStatus.CHANNEL_OPENED)
            {
                this.ConnectColor = ColorUtil.OnColor;
                this.ConnectText = ResourcesHelper.GetResource("btn_disconnect_dev");
                this.CanChange = false;
                
            }
            else if (busStatus == CommunBusStatus.CHANNEL_CLOSED)
            {
                // Clear hides the progress bar, which is shown again if an open was pending when
                // the close arrived; start_connect is then reset.
                Clear();
                if (start_connect)
                {
                    ShowProgress = true;
                }
                start_connect = false;
                this.CanChange = true;
            }
            else if (busStatus == CommunBusStatus.CHANNEL_OPEN_FAILED)
            {
                // A failed open only hides the progress bar and unlocks the pickers; colour and
                // label stay as they are.
                ShowProgress = false;
                start_connect = false;
                this.CanChange = true;
            }
            else if (busStatus == CommunBusStatus.CHANNEL_DEV_ACTIVE_CHANGED)
            {
                // Shows the connected look only when the active channel has an active device;
                // ActiveChannel itself must not be null here.
                if (SystemContext.ActiveChannel.ActiveDevice != null)
                {
                    ShowProgress = false;
                    this.ConnectColor = ColorUtil.OnColor;
                    this.CanChange = false;
                    this.ConnectText = ResourcesHelper.GetResource("btn_disconnect_dev");
                }
            }
            else if(busStatus == CommunBusStatus.CHANNEL_DEV_LOST)
            {
                // A lost device resets the UI only in Single mode and only when no progress bar is
                // showing; if an open is pending, the progress bar is shown again.
                if (SystemConfig.Ins().AppMode == AppModeEnum.Single)
                {
                    if (!this.ShowProgress)
                    {
                        Clear();
                        if (start_connect)
                        {
                            ShowProgress = true;
                        }
                    }
                }
            }
        }
    }
}
