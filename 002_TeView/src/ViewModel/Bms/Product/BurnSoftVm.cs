/*
 * Upgrades the firmware of the active BMS device, either from a local .bin file or from a file
 * named by the latest firmware entry for the device type. UpdateMode switches between the two
 * panes and, when online, asks deviceSoftApi for the latest entry; that result (Tag "0") fills
 * softUrl and softTarget. DownloadSoftCmd then either downloads the file, with the result arriving
 * as Tag "1", or reuses a file already on disk. Both routes end in UpdateByBinFile, which enters
 * update mode for the channel and starts softUpdateHandler. Progress comes back through
 * SoftUpdateHandler_UpdateStageHandler, which ends the run on completion or failure, while
 * DataReceived keeps the version fields current.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using BrariZa.Api;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Handler;
using BrariZa.Model;
using BrariZa.Ptcl;
using BrariZa.System;
using ZenviRix.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Product
{
    /// <summary>
    /// BMS产测-->软件升级
    /// </summary>
    public class BurnSoftVm : CommunBusVm
    {
        /// <summary>
        /// Runs the transfer itself; it is created once and pointed at the active channel before
        /// each upgrade.
        /// </summary>
        private SoftUpdateHandler softUpdateHandler = null;
        private DeviceTypeApi devApi = null;
        /// <summary>
        /// Looks up the latest firmware entry and downloads files; both kinds of result arrive in
        /// DeviceSoftApi_ApiResult.
        /// </summary>
        private DeviceSoftApi deviceSoftApi = null;
        /// <summary>
        /// Serialises handling of overlapping deviceSoftApi results, so the lookup and download
        /// handlers cannot interleave their writes to softUrl and softTarget.
        /// </summary>
        private object lockObj = new object();
        public bool CanBurn
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        /// <summary>
        /// Set when an upgrade starts and reset only when progress reaches TotalBytes.
        /// </summary>
        private bool startUpdateCmd = false;

        /// <summary>
        /// 升级文件路径
        /// </summary>
        private string softUrl = null;

        /// <summary>
        /// 保存路径
        /// </summary>
        private string softTarget = null;

        /// <summary>
        /// progressSteps holds the last progress step (percent divided by 5) and goes back to 0
        /// when an upgrade completes.
        /// </summary>
        private int progressSteps = 0;

        public BurnSoftVm() : base()
        {
            deviceSoftApi = new DeviceSoftApi();
            deviceSoftApi.ApiResult += DeviceSoftApi_ApiResult;
            softUpdateHandler = new SoftUpdateHandler();
            softUpdateHandler.CommunBus = SystemContext.CommunBus; //等于创建回传CommunBus ，也就是可以正常读取回传数据
            softUpdateHandler.UpdateStageHandler += SoftUpdateHandler_UpdateStageHandler;
            Clear();
            // The page opens in local mode, with the local pane shown and the online pane hidden.
            OnlineUpdate = false;
            LocalUpdate = true;
            LocalShow = Visibility.Visible;
            OnlineShow = Visibility.Collapsed;
            UpdateProgress = "";
            if (SystemConfig.Ins().AppMode == 1)
            {
                CanBurn = false;
            }
            else
            {
                CanBurn = true;
            }

        }
        /// <summary>
        /// Resets only the progress bar and the message; version fields and BinFile are kept.
        /// </summary>
        private void Clear()
        {
            ShowProgress = false;
            ErrorInfo = ResourcesHelper.GetResource("lable_soft_update_title");
        }
        /// <summary>
        /// 是否展示进度条
        /// </summary>
        public bool ShowProgress
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// 错误提示信息
        /// </summary>
        public string ErrorInfo
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string BinFile
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 升级进度
        /// </summary>
        public string UpdateProgress
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// 在线升级
        /// </summary>
        public bool OnlineUpdate
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// 本地升级
        /// </summary>
        public bool LocalUpdate
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// 在线升级页面是否展示
        /// </summary>
        public Visibility OnlineShow
        {
            get { return Get<Visibility>(Visibility.Visible); }
            set { Set(value); }
        }

        /// <summary>
        /// 本地升级页面是否展示
        /// </summary>
        public Visibility LocalShow
        {
            get { return Get<Visibility>(Visibility.Visible); }
            set { Set(value); }
        }

        public string NewSoftVer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string CurSoftVer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string SoftDate
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string NewSoftDate
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string DevType
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Runs for every received message. It first copies the active device's version details,
        /// then looks at an echo payload if one is present.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {

            if (SystemContext.ActiveChannel.ActiveDevice != null)
            {
                Device dev = SystemContext.ActiveChannel.ActiveDevice;
                SoftDate = dev.SoftDate;
                // Puts a dot after the first digit, so SoftVer 123 is shown as "1.23".
                CurSoftVer = dev.SoftVer.ToString().Insert(1, ".");
                // A NewSoftVer from an online lookup is kept. Only an empty value is replaced by
                // the placeholder.
                if (NewSoftVer == null || NewSoftVer == "")
                {
                    NewSoftVer = "-";
                }
                DevType = dev.DevType.ToString();
            }

            if (msg != null && msg.Payload != null)
            {
                EchoData echodata = msg.Payload as EchoData;
                if (echodata != null)
                {
                    // An echo from a device whose DevType is not 1 resets the message to the page
                    // title and blanks the progress text.
                    if (echodata.DevType != 1)
                    {
                        ErrorInfo = ResourcesHelper.GetResource("lable_soft_update_title");
                        UpdateProgress = "";
                    }
                }
            }
        }

        #region  选择文件命令

        public ICommand SelectFileCmd
        {
            get
            {
                // Cmd returns the command already registered under this name; on first access
                // RegCmd registers the dialog action, and any exception it throws is logged.
                return Cmd(nameof(SelectFileCmd)) ?? RegCmd(() =>
                 {
                     OpenFileDialog dialog = new OpenFileDialog
                     {
                         Title = "Select File",
                         Filter = "BMS Bin|*.bin;",
                         // 默认先进去默认固件目录里面
                         InitialDirectory = SystemConfig.Ins().SoftPath,
                         RestoreDirectory = true
                     };
                     // Cancelling the dialog leaves the previous BinFile as it was.
                     if (dialog.ShowDialog() == true)
                     {
                         BinFile = dialog.FileName;
                     }
                 }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error(">> " + ex));
            }
        }
        #endregion

        #region 升级软件包命令
        public ICommand DownloadSoftCmd
        {
            get
            {
                return Cmd(nameof(DownloadSoftCmd)) ?? RegCmd(() =>
                {
                    // Each run starts from a blank progress text and the title message, so an
                    // earlier error does not stay on screen.
                    UpdateProgress = "";
                    ShowProgress = false;
                    ErrorInfo = ResourcesHelper.GetResource("lable_soft_update_title");
                    CommunChannel cc = SystemContext.ActiveChannel;
                    // With no active channel or device the command returns quietly, leaving the
                    // title message.
                    if (cc == null || cc.ActiveDevice == null)
                    {
                        return;
                    }
                    // The handler is bound to the channel that is active now, so switching
                    // channels between runs is picked up.
                    softUpdateHandler.Channel = SystemContext.ActiveChannel;
                    if (OnlineUpdate)
                    {
                        logger.Error("1");
                        // Both paths are set only by a successful Tag "0" lookup that returned a
                        // named entry. Without them there is nothing to download.
                        if (softTarget != null && softUrl != null)
                        {
                            logger.Error("1.1");
                            // A file already present at softTarget is burned as it is, without
                            // downloading again. Otherwise the download starts, and burning
                            // continues in DeviceSoftApi_ApiResult once Tag "1" returns the path.
                            if (!File.Exists(softTarget))
                            {
                                logger.Error("1.2");
                                deviceSoftApi.DownloadSoft(softUrl, softTarget);
                            }
                            else
                            {
                                logger.Error("1.3");
                                BinFile = softTarget; //将文件地址给控件
                                UpdateByBinFile(BinFile);
                            }
                        }
                        else
                        {
                            ErrorInfo = ResourcesHelper.GetResource("error_update_soft_no_soft");
                        }

                    }
                    else
                    {
                        logger.Error("2");
                        // Local mode burns whatever BinFile holds; UpdateByBinFile rejects an
                        // empty value or a missing file.
                        UpdateByBinFile(BinFile);
                    }

                }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error(">> " + ex));
            }
        }
        #endregion

        /// <summary>
        /// Handles deviceSoftApi results under lockObj. With Status 1, Tag "0" carries the latest
        /// firmware info and Tag "1" the path of a downloaded file; otherwise a failed lookup drops
        /// the paths and a failed download shows its message.
        /// </summary>
        private void DeviceSoftApi_ApiResult(object sender, ApiEventArgs e)
        {
            lock (lockObj)
            {
                if (e.Status == 1)
                {
                    //查询本地固件信息
                    if (e.Tag == "0")
                    {
                        DeviceSoft soft = null;
                        // The result can be a single entry or a list. From a list the last element
                        // is taken, so a list of three uses index 2.
                        if (e.Result is DeviceSoft)
                        {
                            soft = (DeviceSoft)e.Result;
                        }
                        else if (e.Result is List<DeviceSoft>)
                        {
                            List<DeviceSoft> list = e.Result as List<DeviceSoft>;
                            if (list != null && list.Count > 0)
                            {
                                soft = list[list.Count - 1];
                            }
                        }
                        if (soft != null)
                        {
                            DevType = soft.DevType.ToString();
                            // Reads the active device again here, so the lookup result relies on
                            // that device still being present.
                            CurSoftVer = SystemContext.ActiveChannel.ActiveDevice.SoftVer.ToString().Insert(1, ".");
                            NewSoftVer = soft.VersionStr;
                            NewSoftDate = soft.ReleaseTime.ToShortDateString();
                            string entryUrl = soft.SoftUrl;
                            string name = soft.Name;
                            // The download address is the entry's own SoftUrl, or else the
                            // configured SoftUrl plus the name, and the target is the name inside
                            // SoftPath, e.g. "D:\fw" and "a.bin" give "D:\fw\a.bin". An entry
                            // without a name drops the paths.
                            if (name == null || name == "")
                            {
                                ErrorInfo = ResourcesHelper.GetResource("error_update_soft_no_soft");
                                softTarget = null;
                                softUrl = null;
                            }
                            else
                            {
                                // For example, an entry without a SoftUrl, a configured SoftUrl
                                // ending in "/fw/" and the name "a.bin" give the address
                                // "/fw/a.bin".
                                softUrl = (entryUrl == null || entryUrl == "") ? SystemConfig.Ins().SoftUrl + soft.Name : entryUrl;
                                softTarget = SystemConfig.Ins().SoftPath + "\\" + name;
                            }
                        }
                        else
                        {
                            softTarget = null;
                            softUrl = null;
                        }
                    }
                    //获取固件地址去烧录
                    else if (e.Tag == "1")
                    {
                        // A download result that is not a string is ignored, so no upgrade starts
                        // and no message is shown.
                        string filepath = e.Result as string;
                        if (filepath != null)
                        {
                            ErrorInfo = "";
                            BinFile = filepath; //将文件地址给控件
                            UpdateByBinFile(BinFile);
                        }
                    }
                }
                else if (e.Tag == "0")
                {
                    // A lookup that finds nothing drops the previous type's paths.
                    softTarget = null;
                    softUrl = null;
                }
                else if (e.Tag == "1")
                {
                    ErrorInfo = e.Message;
                }
            }
        }

        /// <summary>
        /// 开始升级固件
        /// </summary>
        private void UpdateByBinFile(string file)
        {
            // Rejects a null or empty path and a file missing on disk before any state changes.
            if (file == null || file == "" || !File.Exists(file))
            {
                ErrorInfo = ResourcesHelper.GetResource("error_update_soft_no_soft");
                logger.Error(">>烧录文件不存在!");
                return;
            }

            // If clearing the read-only flag fails, the error is logged and the upgrade still goes
            // ahead.
            try//去除文件保护
            {
                FileAttributes attribute = File.GetAttributes(file);
                if (attribute.HasFlag(FileAttributes.ReadOnly))
                {
                    File.SetAttributes(file, attribute & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception e) { logger.Error(e); }


            // The progress bar is shown before the channel check.
            startUpdateCmd = true;
            ShowProgress = true;
            CommunChannel ch = SystemContext.ActiveChannel;

            if (ch != null && ch.ActiveDevice != null)
            {
                // Update mode is entered for the channel before the handler starts. It is left
                // again when progress reaches TotalBytes or the handler reports a failure.
                SystemContext.TaskCenter.StartUpdateMode(SystemContext.ActiveChannel.Id);
                // BinFile must be set on the handler before StartUpdate reads it.
                softUpdateHandler.BinFile = file;
                softUpdateHandler.StartUpdate();
            }
            else
            {
                logger.Error(">>固件升级设备为空!!");
            }
        }

        /// <summary>
        /// Progress callback. A TotalBytes of zero, or any Status other than 1, is a failure: it shows
        /// and logs e.Message and leaves update mode. Checking for zero also keeps the percentage
        /// from dividing by zero.
        /// </summary>
        private void SoftUpdateHandler_UpdateStageHandler(object sender, UpdateProgressEventArgs e)
        {
            if (e != null)
            {
                if (e.TotalBytes != 0)
                {
                    ShowProgress = true;
                    if (e.Status == 1)
                    {
                        //进度条
                        float percent = e.Progress * 100 / e.TotalBytes;
                        // The local bar string is built from progressSteps but is not assigned to
                        // any property.
                        string bar = "";
                        // The "0.#" format keeps at most one decimal, so 37.5 shows as "37.5%" and
                        // 25 shows as "25%".
                        UpdateProgress = percent.ToString("0.#") + "%";
                        // Casting truncates before dividing, so 37.5 percent gives step 7 and 25
                        // percent gives step 5.
                        progressSteps = (int)percent / 5;
                        bar = "- ";
                        for (int i = 0; i < progressSteps; i++)
                        {
                            bar = bar + "- ";
                        }
                        // Completion needs Progress to equal TotalBytes exactly. For example, 2048
                        // of 2048 bytes ends the run, while 512 of 2048 only shows "25%".
                        if (e.Progress == e.TotalBytes)
                        {

                            progressSteps = 0;
                            startUpdateCmd = false;
                            ShowProgress = false;
                            ErrorInfo = ResourcesHelper.GetResource("error_update_wait_restart");
                            // Removes the active device from the channel's Devices by its
                            // Identifier. A later upgrade therefore needs a device to be listed on
                            // the channel again.
                            SystemContext.ActiveChannel.Devices.Remove(SystemContext.ActiveChannel.ActiveDevice.Identifier);
                            SystemContext.TaskCenter.StopUpdateMode(SystemContext.ActiveChannel.Id);
                            // The path is cleared, so the next upgrade needs a file to be picked
                            // or downloaded again.
                            BinFile = "";//将文件地址置空，升级要换文件


                        }

                    }
                    else
                    {
                        // A failure keeps BinFile and startUpdateCmd as they are. It only reports
                        // the message and leaves update mode.
                        ErrorInfo = e.Message;
                        logger.Error(">>" + e.Message);
                        ShowProgress = false;
                        SystemContext.TaskCenter.StopUpdateMode(SystemContext.ActiveChannel.Id);
                    }

                }
                else
                {
                    ErrorInfo = e.Message;
                    logger.Error(">>" + e.Message);
                    ShowProgress = false;
                    SystemContext.TaskCenter.StopUpdateMode(SystemContext.ActiveChannel.Id);
                }


            }
        }
        /// <summary>
        /// Connection changes are ignored here; the version fields are refreshed from DataReceived
        /// instead.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {

        }
        #region 显示升级界面
        public ICommand UpdateMode
        {
            get
            {
                return Cmd(nameof(UpdateMode)) ?? RegCmd(() =>
                {
                    // Both flags are checked in turn. If both are true, the online branch runs
                    // second and leaves the online pane visible.
                    if (LocalUpdate)
                    {
                        LocalShow = Visibility.Visible;
                        OnlineShow = Visibility.Collapsed;
                    }
                    if (OnlineUpdate)
                    {
                        LocalShow = Visibility.Collapsed;
                        OnlineShow = Visibility.Visible;
                        if (SystemContext.ActiveChannel != null && SystemContext.ActiveChannel.ActiveDevice != null)
                        {
                            Device dev = SystemContext.ActiveChannel.ActiveDevice;
                            // For example, DevType 7 gives GwUrl followed by
                            // "/device/soft/of/type/7/latest". The answer comes back as Tag "0".
                            string url = SystemConfig.Ins().GwUrl + "/device/soft/of/type/" + dev.DevType + "/latest";
                            deviceSoftApi.LoadLatestDeviceSoft(url, dev.DevType);
                        }
                    }
                    // While an upgrade is running, the current message is kept rather than
                    // replaced by the title.
                    if (!ShowProgress)
                    {
                        ErrorInfo = ResourcesHelper.GetResource("lable_soft_update_title");
                    }
                }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error(">> " + ex));
            }
        }
        #endregion
    }
}
