/*
 * Backs a battery settings form. It reads a fixed set of numbered settings from the active device,
 * shows them as editable text and choice lists, and writes back only the ones the user changed.
 * LoadSetting blanks the form through Clear and sends a read request. The device's Settings reply
 * comes in through DataReceived, which keeps each received Setting object in _lastValues by its
 * code and converts its value for display. SaveSetting compares each stored setting with the
 * matching property, copies differing values into the stored object, gathers them in _chg and
 * sends them in one write message. When the device answers that write, DataReceived shows how many
 * settings were accepted out of _chg's count and then empties _chg.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BrariZa.Common;
using BrariZa.Ptcl;

namespace TeView.ViewModel.Bms.Setting
{
    /// <summary>
    /// 电池设置
    /// </summary>
    public class CellSettingVm : Base.CommunBusVm
    {
        /// <summary>
        /// Holds the Setting object last received for each code, keyed by that code. SaveSetting
        /// writes user edits straight into these same objects, so after a save they carry the
        /// values sent rather than the values read. Clear does not empty this map, so codes
        /// received earlier stay writable after a reload.
        /// </summary>
        IDictionary<int, BrariZa.Ptcl.Setting> _lastValues = new Dictionary<int, BrariZa.Ptcl.Setting>();

        /// <summary>
        /// Runs Clear once so the three choice lists exist before any device reply arrives, since
        /// DataReceived indexes them directly and would fail on a null list.
        /// </summary>
        public CellSettingVm()
        {
            this.Clear();
        }

        /// <summary>
        /// The settings changed by the current save. Its count is the denominator in the save
        /// report, and DataReceived empties it once the write reply comes.
        /// </summary>
        List<BrariZa.Ptcl.Setting> _chg = new List<BrariZa.Ptcl.Setting>();
        /// <summary>
        /// Set to 1 once a write has been sent and back to 0 only by Clear, so write replies are
        /// reported from the first save until the next LoadSetting.
        /// </summary>
        int saveSetting = 0;
        /// <summary>
        /// Taken by SaveSetting around its walk over and edits of the stored settings.
        /// </summary>
        object lockObj = new object();
        /// <summary>
        /// Resets the editable fields to null or empty text so values from an earlier read do not
        /// linger, and builds each choice list only while it is still null. On later calls CellType
        /// and BlacMode stay null until a reply sets them, while CanBaudRate is not reset and keeps
        /// its last selection.
        /// </summary>
        private void Clear()
        {
            // Stops write replies from being reported until the next save sends something.
            saveSetting = 0;
            this.CellType = null;

            this.StdCap = null;
            this.UseCap = null;

            this.PwrOffVolt = null;
            this.PwrOffDelay = null;

            this.Ov1rd = null;
            this.Ov2rd = null;
            this.Ov1rdDelay = null;
            this.Ov2rdRec = null;
            this.DxVoltWarn = null;

            this.Uv1rd = null;
            this.Uv2rd = null;
            this.Uv1rdDelay = null;
            this.Uv2rdRec = null;
            this.DxWarnRec = null;

            this.BlacDxVolt = null;
            this.BlacMode = null;
            this.StartBlacVolt = null;
            this.StopBlacDxVolt = null;
            this.BlacTime = null;

            // These are reset to empty text rather than null; SaveSetting skips the ones it writes
            // when they are null or empty.
            this.CanId = "";
            this.CanExtId = "";
            this.ModbusAddr = "";
            this.BunchNum = "";
            LogInfo = "";

            // Item values are the device codes for setting 50. DataReceived picks items by index,
            // so this order must match its mapping of "1", "2", "4" and "16" to indexes 0 to 3.
            if (this.BlacModeList == null)
            {
                BlacModeList = new List<ComboxItem>();
                var name = Common.ResourcesHelper.GetResource("setting_code_50_0");
                BlacModeList.Add(new ComboxItem(name,"1"));
                name = Common.ResourcesHelper.GetResource("setting_code_50_1");
                BlacModeList.Add(new ComboxItem(name, "2"));
                name = Common.ResourcesHelper.GetResource("setting_code_50_2");
                BlacModeList.Add(new ComboxItem(name, "4"));
                name = Common.ResourcesHelper.GetResource("setting_code_50_3");
                BlacModeList.Add(new ComboxItem(name, "16"));
                BlacMode = BlacModeList[0];
            }

            // Values "1" to "3" of setting 22 map to indexes 0 to 2 in DataReceived, so the item
            // order here must stay as built.
            if (CellTypeList == null)
            {
                CellTypeList = new List<ComboxItem>();
                var name = Common.ResourcesHelper.GetResource("setting_code_22_0");
                CellTypeList.Add(new ComboxItem(name, "1"));
                name = Common.ResourcesHelper.GetResource("setting_code_22_1");
                CellTypeList.Add(new ComboxItem(name, "2"));
                name = Common.ResourcesHelper.GetResource("setting_code_22_2");
                CellTypeList.Add(new ComboxItem(name, "3"));

                CellType = CellTypeList[0];
            }

            // The item with value "4" sits at index 0, matching DataReceived, which maps "4" to
            // index 0 and "1" to "3" to indexes 1 to 3; reordering this list breaks that mapping.
            if (CanBaudRateList == null)
            {
                this.CanBaudRateList = new List<ComboxItem>();
                var name = Common.ResourcesHelper.GetResource("setting_code_16_4");
                CanBaudRateList.Add(new ComboxItem(name,"4"));
                name = Common.ResourcesHelper.GetResource("setting_code_16_1");
                CanBaudRateList.Add(new ComboxItem(name,"1"));
                name = Common.ResourcesHelper.GetResource("setting_code_16_2");
                CanBaudRateList.Add(new ComboxItem(name,"2"));
                name = Common.ResourcesHelper.GetResource("setting_code_16_3");
                CanBaudRateList.Add(new ComboxItem(name,"3"));
                CanBaudRate = CanBaudRateList[0];
            }
            

        }

        /// <summary>
        /// Handles messages only from the active channel's active device; other channels, a null
        /// message and a missing active device are ignored. A Settings payload updates the form
        /// code by code, and a Response payload with the write command types reports the outcome of
        /// SaveSetting.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            var ch = BrariZa.System.SystemContext.ActiveChannel;
            if (msg != null && ch != null && ch.ActiveDevice != null && ch.ActiveDevice.ChannelId == channel)
            {
                if (msg.Payload is Settings)
                {
                    var settings = msg.Payload as Settings;
                    // Codes not matched below are neither shown nor stored, so SaveSetting can
                    // never write them.
                    foreach (var setting in settings.ToList())
                    {
                        #region CAN波特率
                        if (setting.Code == 16)
                        {
                            // Stored even when the value matches no list item. The selection then
                            // stays as it was, and a later save would write the selected item's
                            // value over the unmatched one.
                            _lastValues[16] = setting;
                            if (setting.Value == "1")
                            {
                                CanBaudRate = CanBaudRateList[1];
                            }
                            else if (setting.Value == "2")
                            {
                                CanBaudRate = CanBaudRateList[2];
                            }
                            else if (setting.Value == "3")
                            {
                                CanBaudRate = CanBaudRateList[3];
                            }
                            else if (setting.Value == "4")
                            {
                                CanBaudRate = CanBaudRateList[0];
                            }
                        }
                        #endregion
                        #region CAN扩展ID
                        // The device sends a decimal number that is displayed as upper-case hex
                        // with a 0x prefix, for example "255" becomes "0xFF". int.Parse throws on
                        // text that is not a whole number, leaving the rest of the payload
                        // unprocessed.
                        if (setting.Code == 19)
                        {
                            string hex = "";
                            if (setting.Value != null)
                            {
                                hex = int.Parse(setting.Value).ToString("X");
                            }
                            else
                            {
                                // A null value is shown as a fixed hex default and the setting is
                                // stored with its Name set. Its Value stays null, so SaveSetting
                                // treats any parsed entry as a change and sends it.
                                setting.Name = "19";
                                hex = "1A1";
                            }
                            this.CanExtId = "0x" + hex;
                            _lastValues[19] = setting;
                        }
                        #endregion
                        #region MODBUS通信
                        if (setting.Code == 21)
                        {
                            this.BunchNum = setting.Value;
                            _lastValues[21] = setting;
                        }
                        #endregion
                        #region 电池类型
                        // Values outside "1" to "3" keep the current CellType, which from the
                        // second load on is null after Clear, so SaveSetting would then skip this
                        // code.
                        if (setting.Code == 22)
                        {
                            _lastValues[22] = setting;
                            if (setting.Value == "1")
                            {
                                this.CellType = CellTypeList[0];
                            }
                            else if (setting.Value == "2")
                            {
                                this.CellType = CellTypeList[1];
                            }
                            else if (setting.Value == "3")
                            {
                                this.CellType = CellTypeList[2];
                            }
                        }
                        #endregion
                        #region 标称容量
                        // A null or non-numeric value makes float.Parse throw, and the settings
                        // after this one in the payload are then left unprocessed.
                        if (setting.Code == 23)
                        {
                            // The device value is in thousandths and is shown with three decimals,
                            // so "50000" shows as "50.000" and "1234" shows as "1.234".
                            var capacity = float.Parse(setting.Value)/1000.0f;
                            this.StdCap = capacity.ToString("f3");
                            _lastValues[23] = setting;
                        }
                        #endregion
                        #region ModBus通信地址
                        // Same decimal-to-hex display as code 19, with its own fixed default when
                        // the value is null.
                        if (setting.Code == 43)
                        {
                            string hex = "";
                            if (setting.Value != null)
                            {
                                hex = int.Parse(setting.Value).ToString("X");
                            }
                            else
                            {
                                setting.Name = "43";
                                hex = "AA";
                            }
                            this.ModbusAddr = "0x"+hex;
                            _lastValues[43] = setting;
                        }
                        #endregion
                        #region 有效容量
                        // Same thousandths scaling as code 23, so "2500" shows as "2.500".
                        if (setting.Code == 120)
                        {
                            var capacity = float.Parse(setting.Value) / 1000.0f;
                            this.UseCap = capacity.ToString("f3");
                            _lastValues[120] = setting;
                        }
                        #endregion
                        #region 断电电压
                        // This and the codes below are copied as raw text both ways, and
                        // SaveSetting compares them as plain strings, so "3.60" and "3.6" count as
                        // different values.
                        if (setting.Code == 65)
                        {
                            this.PwrOffVolt = setting.Value;
                            _lastValues[65] = setting;
                        }
                        #endregion
                        #region 断电时间
                        if (setting.Code == 69)
                        {
                            this.PwrOffDelay = setting.Value;
                            _lastValues[69] = setting;
                        }
                        #endregion
                        #region 过压一级告警
                        if (setting.Code == 57)
                        {
                            this.Ov1rd = setting.Value;
                            _lastValues[57] = setting;
                        }
                        #endregion
                        #region 过压二级告警
                        if (setting.Code == 62)
                        {
                            this.Ov2rd = setting.Value;
                            _lastValues[62] = setting;
                        }
                        #endregion
                        #region 过压1级延迟
                        if (setting.Code == 59)
                        {
                            this.Ov1rdDelay = setting.Value;
                            _lastValues[59] = setting;
                        }
                        #endregion
                        #region 过压2级恢复
                        if (setting.Code == 64)
                        {
                            this.Ov2rdRec = setting.Value;
                            _lastValues[64] = setting;
                        }
                        #endregion
                        #region 压差告警
                        if (setting.Code == 70)
                        {
                            this.DxVoltWarn = setting.Value;
                            _lastValues[70] = setting;
                        }
                        #endregion
                        #region 欠压1级告警
                        if (setting.Code == 58)
                        {
                            this.Uv1rd = setting.Value;
                            _lastValues[58] = setting;
                        }
                        #endregion
                        #region 欠压2级告警
                        if (setting.Code == 66)
                        {
                            this.Uv2rd = setting.Value;
                            _lastValues[66] = setting;
                        }
                        #endregion
                        #region 欠压1级延迟
                        if (setting.Code == 60)
                        {
                            this.Uv1rdDelay = setting.Value;
                            _lastValues[60] = setting;
                        }
                        #endregion
                        #region 欠压2级恢复
                        if (setting.Code == 68)
                        {
                            this.Uv2rdRec = setting.Value;
                            _lastValues[68] = setting;
                        }
                        #endregion
                        #region 压差恢复
                        if (setting.Code == 71)
                        {
                            this.DxWarnRec = setting.Value;
                            _lastValues[71] = setting;
                        }
                        #endregion
                        #region 均衡模式
                        // Values other than "1", "2", "4" and "16" leave BlacMode as it was, but
                        // the setting is still stored.
                        if (setting.Code == 50)
                        {
                            #region  0x01:静态均衡 0x02:静态+电压均衡 0x04:静态+压差,0x10静态+动态均衡
                            if (setting.Value == "1")
                            {
                                this.BlacMode = this.BlacModeList[0];
                            }
                            if (setting.Value == "2")
                            {
                                this.BlacMode = this.BlacModeList[1];
                            }
                            if (setting.Value == "4")
                            {
                                this.BlacMode = this.BlacModeList[2];
                            }
                            if (setting.Value == "16")
                            {
                                this.BlacMode = this.BlacModeList[3];
                            }
                            #endregion
                            _lastValues[50] = setting;
                        }
                        #endregion
                        #region 静态均衡开启电压
                        if (setting.Code == 51)
                        {
                            this.StartBlacVolt = setting.Value;
                            _lastValues[51] = setting;
                        }
                        #endregion
                        #region 静态均衡开启压差
                        if (setting.Code == 52)
                        {
                            this.BlacDxVolt = setting.Value;
                            _lastValues[52] = setting;
                        }
                        #endregion
                        #region 静态均衡截止压差
                        if (setting.Code == 53)
                        {
                            this.StopBlacDxVolt = setting.Value;
                            _lastValues[53] = setting;
                        }
                        #endregion
                        #region 静态均衡开启时间
                        if (setting.Code == 56)
                        {
                            this.BlacTime = setting.Value;
                            _lastValues[56] = setting;
                        }
                        #endregion
                    }
                }
                else if(msg.Payload is Response)
                {
                    var response = (Response)msg.Payload;
                    // These command values match the 0 and 0xA0 passed to EvbebexMsg.Encode in
                    // SaveSetting, so this branch handles the reply to a write.
                    if(response.CmdType1 == 0 && response.CmdType2 == 160)
                    {
                        // A zero flag means no write has been sent since the last Clear, so the
                        // reply is not reported.
                        if (saveSetting != 0)
                        {
                            var okText = Common.ResourcesHelper.GetResource("error_update_settting_ok");
                            int okCount = 0;
                            // The first response byte is read as the accepted count only when
                            // Result is 1; otherwise 0 is shown, so with three changes sent the
                            // text ends " [0/3]".
                            if (response.Result == 1)
                            {
                                okCount = response.RespData[0];
                            }
                            // The counts are taken before _chg is emptied on the next line; for
                            // example 4 accepted out of 5 sent shows the ok text followed by "
                            // [4/5]".
                            LogInfo = okText +" [" + okCount + "/" + _chg.Count + "]";
                        }
                        // Emptied for every write reply, reported or not.
                        _chg.Clear();
                    }
                }
                
            }
        }


        /// <summary>
        /// Connection changes are ignored; the form and _lastValues keep their contents until
        /// LoadSetting runs.
        /// </summary>
        protected override void ConnectChanged(BrariZa.Commun.CommunBusStatus busStatus, string channel, BrariZa.Dev.Device dev)
        {
        }




        #region 命令
        /// <summary>
        /// 获取设置参数
        /// </summary>
        public ICommand LoadSetting => Cmd() ?? RegCmd(() =>
        {
            // Blanks the form first, so fields still empty after the reply show which requested
            // codes the device did not answer.
            Clear();
            // Codes 16 and 19 are handled by DataReceived and SaveSetting but are not in this
            // list, so they become editable only if a Settings payload from the device includes
            // them.
            short[] codes = new short[]
                {
                    21,22,23,43,120,
                    65,69,
                    57,58, 59,60,62,64,66,70,68,71,
                    50, 51, 52, 53, 56
                };
            SettingCodes request = new SettingCodes();
            request.AddCodes(codes);

            //获取参数
            var msg = EvbebexMsg.Encode(0, 0xA1, 13, request);
            // The reply arrives later through DataReceived; nothing here waits for it. The read
            // uses command type 0xA1, while SaveSetting writes with 0xA0.
            SendMsgToActiveDevice(msg);
        }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error("->> " + ex));

        /// <summary>
        /// 保存参数
        /// </summary>
        public ICommand SaveSetting => Cmd() ?? RegCmd(() =>
        {
            // Starts from an empty status line and change list so results of a previous save do
            // not mix in.
            LogInfo = "";
            this._chg.Clear();
            lock (lockObj)
            {
                // Only codes present in _lastValues can be written, so a field the device never
                // sent is ignored however it is edited. Each changed value is written into its
                // stored Setting before sending, which makes later saves compare against what was
                // sent.
                foreach (var item in _lastValues.Values)
                {
                    switch (item.Code)
                    {
                        // Compares the selected item's device code, not its display text.
                        case 16:
                            if (CanBaudRate != null)
                            {
                                if (CanBaudRate.Value != item.Value)
                                {
                                    item.Value = CanBaudRate.Value;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 19:
                            // Empty text skips the code, so clearing the field never sends an
                            // empty value.
                            if (this.CanExtId != null && this.CanExtId != "")
                            {
                                string newValue = "0";
                                // With a 0x prefix the rest is read as hex, so "0x1F" becomes
                                // "31". Text such as "0xZZ" throws here, because only the
                                // unprefixed branch catches.
                                if (this.CanExtId.StartsWith("0x"))
                                {
                                    newValue = int.Parse(this.CanExtId.Substring(2), NumberStyles.HexNumber).ToString();
                                }
                                else
                                {
                                    // Unprefixed text is read as hex too, so "10" means sixteen,
                                    // not ten; an upper-case "0X" prefix does not match the check
                                    // above and fails to parse here.
                                    try
                                    {
                                        newValue = int.Parse(this.CanExtId, NumberStyles.HexNumber).ToString();
                                    }
                                    catch
                                    {
                                        // Text that is not hex leaves the stored value, so nothing is sent.
                                        newValue = item.Value;
                                    }
                                }
                                if (newValue != item.Value)
                                {
                                    item.Value = newValue;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 21:
                            // Compared and sent exactly as typed, with no numeric check.
                            if (this.BunchNum != null && this.BunchNum != "")
                            {
                                if (this.BunchNum != item.Value)
                                {
                                    item.Value = this.BunchNum;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 50:
                            // Sends the device code held in the selected item, for example "16"
                            // for the fourth choice.
                            if (this.BlacMode != null)
                            {
                                if (BlacMode.Value != item.Value)
                                {
                                    item.Value = BlacMode.Value;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 22:
                            // Sends the selected item's code "1" to "3"; a null selection leaves
                            // the stored value unsent.
                            if (this.CellType != null)
                            {
                                if (this.CellType.Value != item.Value)
                                {
                                    item.Value = CellType.Value;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 23:
                            // float.Parse reads the text with the current culture. Text it cannot
                            // read throws and ends the save before any message is sent, although
                            // settings earlier in the loop already hold their new values.
                            if (this.StdCap != null && this.StdCap != "")
                            {
                                // Reverses the thousandths scaling, rounded, so "50.00" gives 50000
                                // and "50.0049" gives 50005.
                                var capacity = float.Parse(this.StdCap);
                                var scaled = (int)Math.Round(capacity * 1000);
                                // Compared as the integer's text, so the stored value counts as
                                // unchanged only when it is in the same plain decimal form.
                                if (scaled.ToString() != item.Value)
                                {
                                    item.Value = scaled.ToString();
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 43:
                            // Same hex parsing as code 19; for example "0x10" becomes "16".
                            if (this.ModbusAddr != null && this.ModbusAddr != "")
                            {
                                string newValue = "0";
                                if (this.ModbusAddr.StartsWith("0x"))
                                {
                                    newValue = int.Parse(this.ModbusAddr.Substring(2), NumberStyles.HexNumber).ToString();
                                }
                                else
                                {
                                    try
                                    {
                                        newValue = int.Parse(this.ModbusAddr, NumberStyles.HexNumber).ToString();
                                    }
                                    catch
                                    {
                                        newValue = item.Value;
                                    }
                                }
                                if (newValue != item.Value)
                                {
                                    item.Value = newValue;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 120:
                            // Same rounding as code 23, for example "2.5" gives 2500.
                            if (this.UseCap != null && this.UseCap != "")
                            {
                                var capacity = float.Parse(this.UseCap);
                                var scaled = (int)Math.Round(capacity * 1000);
                                if (scaled.ToString() != item.Value)
                                {
                                    item.Value = scaled.ToString();
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 65:
                            // This and the following cases copy the text as typed. Only null or
                            // empty text is skipped, and no range or number check is made.
                            if (this.PwrOffVolt != null && this.PwrOffVolt != "")
                            {
                                if (this.PwrOffVolt != item.Value)
                                {
                                    item.Value = this.PwrOffVolt;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 69:
                            if (this.PwrOffDelay != null && this.PwrOffDelay != "")
                            {
                                if (this.PwrOffDelay != item.Value)
                                {
                                    item.Value = this.PwrOffDelay;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 57:
                            if (this.Ov1rd != null && this.Ov1rd != "")
                            {
                                if (this.Ov1rd != item.Value)
                                {
                                    item.Value = this.Ov1rd;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 62:
                            if (this.Ov2rd != null && this.Ov2rd != "")
                            {
                                if (this.Ov2rd != item.Value)
                                {
                                    item.Value = this.Ov2rd;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 59:
                            if (this.Ov1rdDelay != null && this.Ov1rdDelay != "")
                            {
                                if (this.Ov1rdDelay != item.Value)
                                {
                                    item.Value = this.Ov1rdDelay;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 64:
                            if (this.Ov2rdRec != null && this.Ov2rdRec != "")
                            {
                                if (this.Ov2rdRec != item.Value)
                                {
                                    item.Value = this.Ov2rdRec;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 70:
                            if (this.DxVoltWarn != null && this.DxVoltWarn != "")
                            {
                                if (this.DxVoltWarn != item.Value)
                                {
                                    item.Value = this.DxVoltWarn;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 58:
                            if (this.Uv1rd != null && this.Uv1rd != "")
                            {
                                if (this.Uv1rd != item.Value)
                                {
                                    item.Value = this.Uv1rd;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 66:
                            if (this.Uv2rd != null && this.Uv2rd != "")
                            {
                                if (this.Uv2rd != item.Value)
                                {
                                    item.Value = this.Uv2rd;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 60:
                            if (this.Uv1rdDelay != null && this.Uv1rdDelay != "")
                            {
                                if (this.Uv1rdDelay != item.Value)
                                {
                                    item.Value = this.Uv1rdDelay;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 68:
                            if (this.Uv2rdRec != null && this.Uv2rdRec != "")
                            {
                                if (this.Uv2rdRec != item.Value)
                                {
                                    item.Value = this.Uv2rdRec;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 71:
                            if (this.DxWarnRec != null && this.DxWarnRec != "")
                            {
                                if (this.DxWarnRec != item.Value)
                                {
                                    item.Value = this.DxWarnRec;
                                    _chg.Add(item);
                                }
                            }
                            break;


                        case 51:
                            if (this.StartBlacVolt != null && this.StartBlacVolt != "")
                            {
                                if (this.StartBlacVolt != item.Value)
                                {
                                    item.Value = this.StartBlacVolt;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 52:
                            if (this.BlacDxVolt != null && this.BlacDxVolt != "")
                            {
                                if (this.BlacDxVolt != item.Value)
                                {
                                    item.Value = this.BlacDxVolt;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 53:
                            if (this.StopBlacDxVolt != null && this.StopBlacDxVolt != "")
                            {
                                if (this.StopBlacDxVolt != item.Value)
                                {
                                    item.Value = this.StopBlacDxVolt;
                                    _chg.Add(item);
                                }
                            }
                            break;
                        case 56:
                            if (this.BlacTime != null && this.BlacTime != "")
                            {
                                if (this.BlacTime != item.Value)
                                {
                                    item.Value = this.BlacTime;
                                    _chg.Add(item);
                                }
                            }
                            break;
                    }
                }
                
            }

            // Sends one write with every changed setting. With none changed no message goes out
            // and only the no-update text is shown.
            if (_chg.Count > 0)
            {
                Settings settings = new Settings();
                // Settings are added in _chg order, which follows the enumeration of _lastValues.
                foreach (var setting in _chg)
                {
                    settings.Add(setting);
                }
                var msg = EvbebexMsg.Encode(0, 0xA0, 13, settings);
                // The flag set after this send makes DataReceived report the device's reply.
                SendMsgToActiveDevice(msg);

                //设置保存参数标志
                this.saveSetting =1;
            }
            else
            {
                // Also shown when values are saved again unchanged after an earlier save, because
                // the stored settings already hold the values that save sent.
                LogInfo = Common.ResourcesHelper.GetResource("error_update_settting_no_update");
            }

        }, TimeSpan.FromMilliseconds(300), true, ex => logger.Error("->> " + ex));
        #endregion

        #region 属性
        /// <summary>
        /// Status text: emptied when a save starts, then either the no-update text or the ok text
        /// with accepted and sent counts.
        /// </summary>
        public string LogInfo
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Selected item whose Value is the setting 22 code sent on save.
        /// </summary>
        public ComboxItem CellType
        {
            get => Get<ComboxItem>();
            set => Set(value);
        }

        /// <summary>
        /// Built once by Clear; DataReceived relies on its index order.
        /// </summary>
        public List<ComboxItem> CellTypeList
        {
            get => Get<List<ComboxItem>>();
            set => Set(value);
        }

        /// <summary>
        /// Text with three decimals for setting 23; SaveSetting multiplies it by 1000 and rounds
        /// before sending.
        /// </summary>
        public string StdCap
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Text with three decimals for setting 120, converted the same way as StdCap.
        /// </summary>
        public string UseCap
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 65, not converted either way.
        /// </summary>
        public string PwrOffVolt
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 69.
        /// </summary>
        public string PwrOffDelay
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 57.
        /// </summary>
        public string Ov1rd
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 62.
        /// </summary>
        public string Ov2rd
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 59.
        /// </summary>
        public string Ov1rdDelay
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 64.
        /// </summary>
        public string Ov2rdRec
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 70.
        /// </summary>
        public string DxVoltWarn
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 58.
        /// </summary>
        public string Uv1rd
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 66.
        /// </summary>
        public string Uv2rd
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 60.
        /// </summary>
        public string Uv1rdDelay
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 68.
        /// </summary>
        public string Uv2rdRec
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 71.
        /// </summary>
        public string DxWarnRec
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Selected item whose Value is the setting 50 code "1", "2", "4" or "16".
        /// </summary>
        public ComboxItem BlacMode
        {
            get => Get<ComboxItem>();
            set => Set(value);
        }

        /// <summary>
        /// Built once by Clear; DataReceived relies on its index order.
        /// </summary>
        public List<ComboxItem> BlacModeList
        {
            get => Get<List<ComboxItem>>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 51.
        /// </summary>
        public string StartBlacVolt
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 52.
        /// </summary>
        public string BlacDxVolt
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 53.
        /// </summary>
        public string StopBlacDxVolt
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 56.
        /// </summary>
        public string BlacTime
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Built once by Clear, with the "4" item first.
        /// </summary>
        public List<ComboxItem> CanBaudRateList
        {
            get => Get<List<ComboxItem>>();
            set => Set(value);
        }

        /// <summary>
        /// Selected item whose Value is the setting 16 code; Clear leaves it unchanged after the
        /// first call.
        /// </summary>
        public ComboxItem CanBaudRate
        {
            get => Get<ComboxItem>();
            set => Set(value);
        }

        public string CanId
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Hex text with a 0x prefix for setting 19; SaveSetting converts it back to decimal before
        /// comparing.
        /// </summary>
        public string CanExtId
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Hex text with a 0x prefix for setting 43, converted back to decimal the same way.
        /// </summary>
        public string ModbusAddr
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Raw text of setting 21.
        /// </summary>
        public string BunchNum
        {
            get => Get<string>();
            set => Set(value);
        }
        #endregion
    }
}
