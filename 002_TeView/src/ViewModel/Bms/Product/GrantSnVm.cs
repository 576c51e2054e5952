/*
 * Reads and writes the serial number of the active device. GrantSnCmd reuses the cached License
 * when it matches the device; otherwise it asks the gateway for one using the device's three chip
 * IDs. LicenseApi_ApiResult checks the answer, fills the display fields and calls WriteSn, which
 * sends the encoded license as command 0/3. The device's Response to 0/3 is handled in
 * DataReceived, which sets the status and then sends command 0/10. ConnectChanged fills the fields
 * when a device is added on the active channel and clears them when the remembered channel is
 * opened or closed.
 */
using NLog;
using System;
using System.IO.Ports;
using System.Windows.Input;
using BrariZa.Api;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;
using BrariZa.System;
using ZenviRix.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Product
{
    public class GrantSnVm : CommunBusVm
    {
        /// <summary>
        /// Requests licenses from the gateway; the answers arrive in LicenseApi_ApiResult.
        /// </summary>
        LicenseApi licenseApi = null;
        /// <summary>
        /// The last license returned by the gateway, kept so a later GrantSnCmd for the same
        /// DeviceId can write it without a new request.
        /// </summary>
        License lic = null;
        /// <summary>
        /// The channel of the last device-added event, used to decide which open or close events
        /// clear the fields.
        /// </summary>
        string chl_id = null;

        public GrantSnVm() : base()
        {
            Clear();
            licenseApi = new LicenseApi();
            licenseApi.ApiResult += LicenseApi_ApiResult;
            ErrorInfo = ResourcesHelper.GetResource("lable_grant_sn_title");
        }

        private void LicenseApi_ApiResult(object sender, ApiEventArgs e)
        {
            // A status other than 1, or a null result, only shows e.Message and leaves the fields
            // as they were.
            if (e.Status == 1 && e.Result != null)
            {
                Device VM = SystemContext.ActiveChannel.ActiveDevice;
                lic = e.Result as License;
                // A result that is not a License, or no active device, blanks every field.
                if (lic == null || VM == null)
                {
                    Clear();
                    return;
                }
                DevType = lic.DeviceType.ToString();
                DevId = lic.DeviceId.ToString();
                string sn = lic.Sn;
                // An all-zero SN or DeviceId is reported as having no SN, and nothing is written
                // to the device.
                if (sn == "0000000000000000" || lic.DeviceId == "000000000000")
                {
                    SnStatus = ResourcesHelper.GetResource("error_sn_sts_no_sn");
                }
                else
                {
                    SnStatus = ResourcesHelper.GetResource("error_sn_sts_ok");
                    // A license for a different device type stops here, before the SN and chip
                    // fields are filled and before anything is written.
                    if (lic.DeviceType != VM.DevType)
                    {
                        ErrorInfo = ResourcesHelper.GetResource("error_mcu_had_grant_sn");
                        return;
                    }
                    // Splits a 16-character SN into groups of four, so "ABCDEFGHIJKLMNOP" becomes
                    // "ABCD-EFGH-IJKL-MNOP".
                    DevSn = sn.Insert(4, "-").Insert(9, "-").Insert(14, "-");

                    // Eight-digit uppercase hex, so a Cid0 of 0x1A2B becomes "00001A2B".
                    string CID0 = VM.Cid0.ToString("X8");
                    string CID1 = VM.Cid1.ToString("X8");
                    string CID2 = VM.Cid2.ToString("X8");
                    McuId = CID0 + "-" + CID1 + "-" + CID2;
                    SoftDate = VM.SoftDate;
                    ErrorInfo = ResourcesHelper.GetResource("error_get_sn_ok");
                    // PctDate is the local date at the moment the answer arrives, not a date from
                    // the license.
                    PctDate = System.DateTime.Now.ToString("yyyy-MM-dd");
                    SnTime = lic.DateTime.ToString("yyyy-MM-dd");
                    // Two-digit hex, so a Ptcl of 10 shows as "0A".
                    PtclCode = VM.Ptcl.ToString("X2").ToUpper();
                    if (lic != null && lic.Sn != "0000000000000000")
                    {
                        WriteSn(lic);
                    }
                    else
                    {
                        int type = 3380;
                        string version = "11";
                        string url = SystemConfig.Ins().GwUrl + "/license/gain/type/" + type + "/chip/" + CID0 + "/" + CID1 + "/" + CID2 + "/v/" + version;
                        licenseApi.GetDeviceLicense(url);
                    }
                }
            }
            else
            {
                ErrorInfo = e.Message;
            }
        }
        public void WriteSn(License license)
        {
            // EncodeSnData builds the byte payload from the license. It is sent as command 0/3,
            // the same pair DataReceived matches to read the device's answer.
            byte[] bs = PayloadCodec.EncodeSnData(license, 300);
            BytesPayload bp = new BytesPayload(bs);
            Send(0, 3, bp);
        }
        private void Send(int type1, int type2, Payload pay)
        {
            // Uses the same third argument, 13, as the follow-up 0/10 send in DataReceived.
            EvbebexMsg msg = EvbebexMsg.Encode(type1, type2, 13, pay);
            SendMsgToActiveDevice(msg);
        }
        #region Clear
        /// <summary>
        /// Resets only the device fields; ErrorInfo is left for the caller to set.
        /// </summary>
        private void Clear()
        {
            DevType = "-";
            DevId = "-";
            DevSn = "-";
            SnTime = "-";
            McuId = "-";
            SnStatus = "-";
            SoftVer = "-";
            SoftDate = "-";
            PctDate = "-";
            PtclCode = "-";
        }
        #endregion

        #region GrantSnCmd
        public ICommand GrantSnCmd
        {
            get
            {
                return Cmd(nameof(GrantSnCmd)) ?? RegCmd(() =>
                {
                    CommunChannel PORT = SystemContext.ActiveChannel;

                    // Without an active channel and device, the device-lost message is shown and
                    // nothing is requested.
                    if (PORT == null || PORT.ActiveDevice == null)
                    {
                        ErrorInfo = ResourcesHelper.GetResource("error_sn_dev_lost");
                        return;
                    }
                    Device VM = PORT.ActiveDevice;
                    string CID0 = VM.Cid0.ToString("X8");
                    string CID1 = VM.Cid1.ToString("X8");
                    string CID2 = VM.Cid2.ToString("X8");
                    if (!(CID0 == null || CID0 == "" || CID1 == null || CID1 == "" || CID2 == null || CID2 == ""))
                    {
                        // A cached license is reused only for the same DeviceId and with a
                        // non-zero SN. Anything else, including a first run, goes to the gateway.
                        if (lic != null && lic.DeviceId == VM.DeviceId && lic.Sn != "0000000000000000")
                        {
                            WriteSn(lic);
                        }
                        else
                        {
                            // The request URL carries the device's own DevType, the three chip IDs
                            // and version "11".
                            int type = VM.DevType;
                            string version = "11";
                            string url = SystemConfig.Ins().GwUrl + "/license/gain/type/" + type + "/chip/" + CID0 + "/" + CID1 + "/" + CID2 + "/v/" + version;
                            licenseApi.GetDeviceLicense(url);
                        }
                    }
                    else
                    {
                        ErrorInfo = ResourcesHelper.GetResource("error_sn_mcu_id_invalid");

                    }
                }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error(">> " + ex));
            }
        }
        #endregion
        #region OpenDevQrCode
        public ICommand OpenDevQrCode
        {
            get
            {
                return Cmd(nameof(OpenDevQrCode)) ?? RegCmd(() =>
                {

                }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error(">> " + ex));
            }
        }
        #endregion
        #region 获取写入的序列化信息
        public string DevType
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string DevId
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string DevSn
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string SnTime
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string SoftVer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string PtclCode
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string SoftDate
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string PctDate
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string McuId
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string SnStatus
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string ErrorInfo
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        #endregion

        #region DataReceived
        /// <summary>
        /// An echo payload refreshes the device fields. Any other payload is checked for a Response
        /// to the SN write.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            if (msg != null && msg.Payload != null)
            {
                EchoData echodata = msg.Payload as EchoData;
                if (echodata != null)
                {
                    Device dd = SystemContext.ActiveChannel.ActiveDevice;
                    if (dd != null)
                    {
                        DevType = dd.DevType.ToString();
                        DevId = dd.DeviceId;
                        // The grouping needs an SN of at least 12 characters; a shorter one makes
                        // Insert throw.
                        DevSn = dd.SN.Insert(4, "-").Insert(9, "-").Insert(14, "-");
                        string CID0 = dd.Cid0.ToString("X8");
                        string CID1 = dd.Cid1.ToString("X8");
                        string CID2 = dd.Cid2.ToString("X8");
                        McuId = CID0 + "-" + CID1 + "-" + CID2;
                        SoftVer = dd.SoftVer.ToString().Insert(1, ".");
                        SoftDate = dd.SoftDate;
                        PtclCode = dd.Ptcl.ToString("X2").ToUpper();
                    }
                }
                else//序列号写入状态
                {
                    Response api = msg.Payload as Response;
                    if (api != null)
                    {
                        if (api.CmdType1 == 0 && api.CmdType2 == 3)
                        {
                            // Result 0 counts as a failed write; any other value counts as
                            // success.
                            if (api.Result == 0)
                            {
                                SnStatus = ResourcesHelper.GetResource("error_sn_sts_no_sn");
                                ErrorInfo = ResourcesHelper.GetResource("error_sn_sts_failed");
                            }
                            else
                            {
                                SnStatus = ResourcesHelper.GetResource("error_sn_sts_ok");
                                ErrorInfo = ResourcesHelper.GetResource("error_sn_sts_success");
                            }
                            // After either outcome, command 0/10 is sent on the same channel with
                            // no payload.
                            CommunBus.Send(channel, 0, 10, 13, null, 0);
                        }
                    }
                }
            }
        }
        #endregion
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            switch (busStatus)
            {
                case CommunBusStatus.CHANNEL_DEV_ADDED:
                    {
                        CommunChannel ch = SystemContext.ActiveChannel;
                        // Adds on channels other than the active one are ignored and do not change
                        // chl_id.
                        if (ch.Id != channel)
                        {
                            return;
                        }

                        // Remembering the channel lets a later open or close of it clear these
                        // fields.
                        chl_id = ch.Id;

                        if (ch.ActiveDevice != null)
                        {
                            Device VM = ch.ActiveDevice;
                            ErrorInfo = ResourcesHelper.GetResource("lable_grant_sn_title");
                            DevType = VM.DevType.ToString();
                            DevId = VM.DeviceId;
                            string SN = VM.SN;
                            // The same all-zero rule as LicenseApi_ApiResult decides the status
                            // shown on connect.
                            if (VM.SN == "0000000000000000" || VM.DeviceId == "000000000000")
                            {
                                SnStatus = ResourcesHelper.GetResource("error_sn_sts_no_sn");
                            }
                            else
                            {
                                SnStatus = ResourcesHelper.GetResource("error_sn_sts_ok");
                            }
                            DevSn = SN.Insert(4, "-").Insert(9, "-").Insert(14, "-");
                            string CID0 = VM.Cid0.ToString("X8");
                            string CID1 = VM.Cid1.ToString("X8");
                            string CID2 = VM.Cid2.ToString("X8");
                            McuId = CID0 + "-" + CID1 + "-" + CID2;
                            SoftVer = VM.SoftVer.ToString().Insert(1, ".");
                            SoftDate = VM.SoftDate;
                            PtclCode = VM.Ptcl.ToString("X2").ToUpper();
                        }
                        else
                        {
                            // A device-added event with no active device blanks the fields.
                            Clear();
                        }
                        break;
                    }
                case CommunBusStatus.CHANNEL_OPENED:
                case CommunBusStatus.CHANNEL_CLOSED:
                    {
                        // Only the channel recorded by the last add clears the fields; other
                        // channels and statuses are ignored.
                        if (chl_id == channel)
                        {
                            Clear();
                        }
                        break;
                    }
            }
        }
    }
}
