/*
 * Drives the footer bar for the device on the active channel. It shows that device's identity,
 * lights the charge and discharge switch indicators from incoming BmsData, and sends restart,
 * switch, power-mode and recording commands to it. Bus callbacks inherited from CommunBusVm feed
 * it: DataReceived filters messages down to the active device and updates the switch flags that
 * the toggle commands read, and ConnectChanged resets the footer on close and fills in the
 * identity when a device is added. Recording state is shared by SaveRecordCmd, DataReceived (which
 * hands accepted messages to the running recorder) and Clear. BaseDataVm gets its record count
 * from both the file store and the recorder.
 */
using LiveCharts.Wpf;
using LiveCharts;
using Microsoft.Win32;
using NLog;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Data;
using BrariZa.Dev;
using BrariZa.System;
using TeView.Common;
using TeView.ViewModel.Base;
using TeView.ViewModel.Bms.Real;
using BrariZa.Ptcl;
using BrariZa.Common;
using BrariZa.Model;
using System.Threading;
using BrariZa.Handler;
using TeView.View.Framework;
using TeView.View.Module;

namespace TeView.ViewModel.Framework
{
    public class FootViewVm : CommunBusVm
    {
        
        /// <summary>
        /// Sets things up in a fixed order: texts first, then the file-store subscription, then
        /// Clear for the initial indicators. m_save_rec is still false at that point, so the record
        /// indicator starts off.
        /// </summary>
        public FootViewVm()
        {
            ConnectDevVm = new ConnectDeviceVm();
            ConnectedDeviceInfo = ResourcesHelper.GetResource("welcome_using_soft");
            DevCompany = "--- " + ResourcesHelper.GetResource("evbebex_company_name") + " ---";
            // Only a FileDataStore is hooked up. Any other store type, or no store, leaves
            // fileStore null, and the flush on device add is then skipped.
            DataStore store = SystemContext.DataCenter.GetStore(DataStoreType.FIlE);
            if (store != null && store is FileDataStore)
            {
                fileStore = (FileDataStore)store;
                fileStore.OnStoreChanged += FileStore_OnStoreChanged;
            }
            Clear();
            // CanOp is false when AppMode is 1 and true for any other mode.
            if (SystemConfig.Ins().AppMode == 1)
            {
                CanOp = false;
            }
            else
            {
                CanOp = true;
            }
        }

        
        /// <summary>
        /// Latest ChgMos and DsgMos states reported by the device. The switch commands read them to
        /// pick which code to send, and both are false before any BmsData arrives and after Clear.
        /// </summary>
        private bool m_chg_open = false;
        private bool m_dsg_open = false;

        /// <summary>
        /// True while a recording runs. Only SaveRecordCmd flips it; Clear reads it to keep the
        /// record indicator lit across a disconnect.
        /// </summary>
        private bool m_save_rec = false;


        private ResponseResult result=null;

        private FileDataStore fileStore=null;

        /// <summary>
        /// Non-null only between starting and stopping a recording in SaveRecordCmd.
        /// </summary>
        private BmsDataOutputHandler outputHandler = null;

        /// <summary>
        /// Mirrors the store's total record count into BaseDataVm, so BaseDataVm must be assigned
        /// before the store raises this event.
        /// </summary>
        private void FileStore_OnStoreChanged(object sender, StoreChangedEvent e)
        {
            BaseDataVm.SaveRecCount = e.TotalCount.ToString();
        }

        public bool DisconnectProgress { get => Get(false); set => Set(value); }


        /// <summary>
        /// Resets the footer to its disconnected look: blank identity and every indicator off but
        /// the record one, which follows a recording that goes on. The switch flags m_chg_open and
        /// m_dsg_open go off with their indicators.
        /// </summary>
        private void Clear()
        {
            DevId = "";
            SnSts = "";
            RestartColor = ColorUtil.OffColor;
            DsgMosColor = ColorUtil.OffColor;
            ChgMosColor = ColorUtil.OffColor;
            CloudLockColor = ColorUtil.OffColor;
            RecDataColor = m_save_rec ? ColorUtil.OnColor : ColorUtil.OffColor;
            ResetParmColor = ColorUtil.OffColor;
            HelpParmColor = ColorUtil.OffColor;
            m_chg_open = false;
            m_dsg_open = false;

            DisconnectProgress = false;
        }

        /// <summary>
        /// Writes the same SaveRecCount that the file-store handler writes, taking the recorder's
        /// running total. Unlike that handler, it tolerates a null BaseDataVm.
        /// </summary>
        private void OutputHandler_OutputProgress(object sender, ProgressEventArgs e)
        {
            if (BaseDataVm != null)
            {
                BaseDataVm.SaveRecCount = e.Total.ToString();
            }
        }

        public bool CanOp { get => Get(false); set => Set(value); }
        public ConnectDeviceVm ConnectDevVm { get => Get<ConnectDeviceVm>(); set => Set(value); }
        public string DevCompany { get => Get<string>(); set => Set(value); }
        public string DevId { get => Get<string>(); set => Set(value); }
        public string SnSts { get => Get<string>(); set => Set(value); }
        public string ConnectedDeviceInfo { get => Get<string>(); set => Set(value); }


        /// <summary>
        /// 数据包接收回调
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="msg"></param>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            // Drops a message that has no payload, every message while no channel or device is
            // active, and any message whose Identifier differs from the active device's. Traffic
            // from other devices therefore never moves the indicators.
            if (msg == null || msg.Payload == null)
            {
                return;
            }
            if (SystemContext.ActiveChannel == null)
            {
                return;
            }
            Device dev = SystemContext.ActiveChannel.ActiveDevice;
            if (dev == null)
                return;
            if (dev.Identifier != msg.Identifier)
            {
                return;
            }
            // The field is read once into a local, so the null check and the assignment use the
            // same object even if SaveRecordCmd clears the field in between.
            BmsDataOutputHandler recorder = outputHandler;
            if (recorder != null)
            {
                // Every accepted message becomes the recorder's current Msg, whether or not it
                // carries BmsData.
                recorder.Msg = msg;
            }
            if (msg.Payload is BmsData)
            {
                BmsData data = (BmsData)msg.Payload;
                // Flags and colours are updated together, so the toggle commands act on the same
                // state the indicators show.
                m_chg_open = data.ChgMos;
                m_dsg_open =data.DsgMos;
                if (data.ChgMos)
                {
                    ChgMosColor = ColorUtil.OnColor;
                }
                else
                {
                    ChgMosColor = ColorUtil.OffColor;
                }
                if (data.DsgMos)
                {
                    DsgMosColor = ColorUtil.OnColor;
                }
                else
                {
                    DsgMosColor = ColorUtil.OffColor;
                }
            }
        }


        /// <summary>
        /// CHANNEL_OPENED changes nothing; identity appears only on CHANNEL_DEV_ADDED.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            if (busStatus == CommunBusStatus.CHANNEL_OPENED)
            {
            }
            else if (busStatus == CommunBusStatus.CHANNEL_CLOSED)
            {
                Clear();
                // A dash stands for no count while disconnected. This line needs BaseDataVm to be
                // assigned before any channel closes.
                BaseDataVm.SaveRecCount = "-";
            }
            else if (busStatus == CommunBusStatus.CHANNEL_DEV_ADDED)
            {
                UpdateInfo(dev);
                if(fileStore != null)
                {
                    // The file store is flushed only after the new device's identity is shown.
                    fileStore.Flush();
                }
            }
        }

        /// <summary>
        /// Picks the identity text. DevType 1 gets the upgrade label. Otherwise, a device whose
        /// Identifier equals its DeviceId gets a version label, and any other device shows its
        /// Identifier. A null device clears both fields.
        /// </summary>
        private void UpdateInfo(Device dev)
        {
            if (dev != null)
            {
                if(dev.DevType == 1)
                {
                    SnSts = "Upgrade Mode";
                    DevId = "IMEI: " + dev.DeviceId;
                }
                else
                {
                    if (dev.Identifier == dev.DeviceId)
                    {
                        // A dot is inserted after the first character of SoftVer's text, so a
                        // SoftVer of 123 gives "EVBEBEX-BMS V1.23".
                        SnSts = "EVBEBEX-BMS V" + dev.SoftVer.ToString().Insert(1, ".");
                        DevId = "IMEI: " + dev.DeviceId;
                    }
                    else
                    {
                        SnSts = dev.Identifier;
                        DevId = "IMEI: " + dev.DeviceId;
                    }
                }
                
            }
            else
            {
                SnSts = "";
                DevId = "";
            }
        }

        public string RestartColor { get => Get<string>(); set => Set(value); }
        public string ChgMosColor { get => Get<string>(); set => Set(value); }
        public string DsgMosColor { get => Get<string>(); set => Set(value); }
        public string RecDataColor { get => Get<string>(); set => Set(value); }
        public string CloudLockColor { get => Get<string>(); set => Set(value); }
        public string ResetParmColor { get => Get<string>(); set => Set(value); }
        public string HelpParmColor { get => Get<string>(); set => Set(value); }
        public BaseDataVm BaseDataVm { get; set; }



        #region Command


        /// <summary>
        /// Each command property yields what Cmd() returns and falls back to RegCmd when that is
        /// null. Every command here passes the same 300 ms span and true flag, and its exception
        /// lambda only logs.
        /// </summary>
        public ICommand RestartBmsCmd
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    Send(0, 1, null);
                }, TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        public ICommand ControlChgMosCmd
        {
            get => Cmd() ?? RegCmd(() =>
            {
                // The code follows the last reported ChgMos state rather than a local toggle, so
                // pressing twice before new data arrives sends the same code twice. With no data
                // yet, m_chg_open is false and 6 is sent.
                if (m_chg_open)
                {
                    Send(3, 7, null);
                }
                else
                {
                    Send(3, 6, null);
                }
            }, TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        public ICommand ControlDsgMosCmd
        {
            get => Cmd() ?? RegCmd(() =>
            {
                // Same scheme as the charge switch, reading m_dsg_open and choosing between codes
                // 9 and 8.
                if (m_dsg_open)
                {
                    Send(3, 9, null);
                }
                else
                {
                    Send(3, 8, null);
                }
            }, TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }
        public ICommand IntoPowerMode
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    // Order matters here. Background tasks stop and the channel is cleared before
                    // the message goes out, and the channel closes only after a 500 ms pause that
                    // follows the send.
                    CommunChannel channel = SystemContext.ActiveChannel;
                    if (channel != null)
                    {
                        SystemContext.TaskCenter.StopAllTask();
                        SystemContext.ActiveChannel.Clear();
                        Send(0, 5, new BytesPayload(new byte[] { 1 }));
                        Thread.Sleep(500);
                        SystemContext.ActiveChannel.Close();

                        // The connect view's progress is hidden only after the channel has closed.
                        ConnectDevVm.ShowProgress = false;
                    }

                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        public ICommand IntoPowerOff
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    if (SystemContext.ActiveChannel != null)
                    {
                        // Uses the same type pair as IntoPowerMode but with payload byte 2, and it
                        // leaves tasks running and the channel open.
                        Send(0, 5, new BytesPayload(new byte[] { 2 }));
                    }

                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        public ICommand PowerOff
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    Send(3, 9, null);
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        /// <summary>
        /// Every footer command is encoded with the same third argument, 13, and goes to the active
        /// device through SendMsgToActiveDevice.
        /// </summary>
        private void Send(int type1, int type2, Payload pay)
        {
            EvbebexMsg msg = EvbebexMsg.Encode(type1,type2,13,pay);
            SendMsgToActiveDevice(msg);
        }


        public ICommand SaveRecordCmd
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    // Recording writes one row a second of the active device's data.
                    m_save_rec = !m_save_rec;
                    // Each start builds a fresh recorder, wires its progress to the record count
                    // and calls Start(1). Each stop calls Stop and drops the reference, so
                    // DataReceived no longer feeds it.
                    if (m_save_rec)
                    {
                        outputHandler = new BmsDataOutputHandler();
                        outputHandler.OutputProgressHandler += OutputHandler_OutputProgress;
                        outputHandler.Start(1);
                        RecDataColor = ColorUtil.OnColor;
                    }
                    else
                    {
                        outputHandler.Stop();
                        outputHandler = null;
                        RecDataColor = ColorUtil.OffColor;
                    }
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">> " + ex); }
                 );
        }

        public ICommand ResetParmsCmd
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    // Only lights the reset indicator; nothing is sent to the device.
                    ResetParmColor = ColorUtil.OnColor;
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error("-->> " + ex); }
                 );
        }


        public ICommand HelpCmd
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    // Opens a new non-modal help window on every press.
                    new HelpWin().Show();
            },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error("-->> " + ex); }
                 );
        }

        public ICommand ExportLoggerCmd
        {
            get => Cmd() ?? RegCmd(() =>
                {
                    // The suggested name stamps the local time to the second in yyyyMMddHHmmss
                    // form.
                    SaveFileDialog dialog = new SaveFileDialog
                    {
                        Title = "Export Log",
                        Filter = "Zip|*.zip",
                        FileName = "Log_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip",
                        RestoreDirectory = true
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        // File.Create overwrites an existing file with the chosen name.
                        using (ZipArchive zip = new ZipArchive(File.Create(dialog.FileName), ZipArchiveMode.Create))
                        {
                            // Only files directly in the log folder are added, each under its bare
                            // file name; subfolders are not included.
                            foreach (string file in Directory.GetFiles(SystemConfig.Ins().LogPath))
                            {
                                zip.CreateEntryFromFile(file, Path.GetFileName(file));
                            }
                        }
                    }
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error("-->> " + ex); }
                 );
        }

        #endregion
    }
}
