/*
 * Reads ten protection settings from the active device, shows each as editable text, and writes
 * back only those the user changed. LoadSetting blanks the fields and requests codes 75 to 84.
 * DataReceived fills each field and remembers the received Setting object in _lastValues by code.
 * SaveSetting compares each remembered object with its field, copies changed non-empty text into
 * that object, collects it in _chg and sends one write message. The write reply reports how many
 * settings the device accepted, out of the size of _chg.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Setting
{
    public class CurrentSettingVm : CommunBusVm
    {
        /// <summary>
        /// Setting objects from the last read, keyed by code. SaveSetting edits these same objects,
        /// so after a save they hold the new text whether or not the device accepted it. Only codes
        /// present here can be saved.
        /// </summary>
        private IDictionary<int, BrariZa.Ptcl.Setting> _lastValues = new Dictionary<int, BrariZa.Ptcl.Setting>();
        /// <summary>
        /// Settings sent by the last save. Its count is the total shown in the reply message, and
        /// every write reply empties it.
        /// </summary>
        private List<BrariZa.Ptcl.Setting> _chg = new List<BrariZa.Ptcl.Setting>();
        /// <summary>
        /// Set to 1 once a save sends; it gates the reply message and is reset by the next save or
        /// load.
        /// </summary>
        private int saveSetting = 0;
        public CurrentSettingVm() {
            
        }
        /// <summary>
        /// Blanks the fields first, so values from a previous read do not stay on screen if no
        /// reply comes. _lastValues is kept, and replies overwrite it code by code.
        /// </summary>
        public ICommand LoadSetting => Cmd() ?? RegCmd(() => {
            Clear();
            short[] codes = { 77, 78, 79, 75, 76, 80, 81, 82, 83, 84 };
            var cds = new SettingCodes();
            cds.AddCodes(codes);
            var msg = EvbebexMsg.Encode(0, 161, 13, cds);
            SendMsgToActiveDevice(msg);

        }, window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("->> " + ex));

        public ICommand SaveSetting => Cmd() ?? RegCmd(() =>
        {
            LogInfo = null;
            saveSetting = 0;
            _chg.Clear();
            // Only codes read earlier can be saved. With nothing read, _lastValues is empty and
            // the no-update message shows.
            foreach (var item in _lastValues.Values)
            {
                switch (item.Code)
                {
                    case 77:
                        // Empty or null text means leave the setting unchanged, so a field cannot
                        // be written as blank. Text equal to the stored value is skipped; the
                        // comparison is exact string equality, so "5" and "5.0" count as
                        // different.
                        if (DsgOc1rd!=null && DsgOc1rd != "")
                        {
                            if (DsgOc1rd != item.Value)
                            {
                                // The stored Setting is changed in place, so saving the same text
                                // again finds no difference.
                                item.Value = DsgOc1rd;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 78:
                        if (DsgOcDelay != null && DsgOcDelay != "")
                        {
                            if (DsgOcDelay != item.Value)
                            {
                                item.Value = DsgOcDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 79:
                        if (DsgOcRecDelay != null && DsgOcRecDelay != "")
                        {
                            if (DsgOcRecDelay != item.Value)
                            {
                                item.Value = DsgOcRecDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 75:
                        if (Oc2rd != null && Oc2rd != "")
                        {
                            if (Oc2rd != item.Value)
                            {
                                item.Value = Oc2rd;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 76:
                        if (Oc2rdDelay != null && Oc2rdDelay != "")
                        {
                            if (Oc2rdDelay != item.Value)
                            {
                                item.Value = Oc2rdDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 80:
                        if (ChgOc1rd != null && ChgOc1rd != "")
                        {
                            if (ChgOc1rd != item.Value)
                            {
                                item.Value = ChgOc1rd;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 81:
                        if (ChgOcDelay != null && ChgOcDelay != "")
                        {
                            if (ChgOcDelay != item.Value)
                            {
                                item.Value = ChgOcDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 82:
                        if (ChgOcRecDelay != null && ChgOcRecDelay != "")
                        {
                            if (ChgOcRecDelay != item.Value)
                            {
                                item.Value = ChgOcRecDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 83:
                        if (Scd != null && Scd != "" )
                        {
                            if (Scd != item.Value)
                            {
                                item.Value = Scd;
                                _chg.Add(item);
                            }
                        }
                        break;
                    case 84:
                        if (ScdDelay != null && ScdDelay != "")
                        {
                            if (ScdDelay != item.Value)
                            {
                                item.Value = ScdDelay;
                                _chg.Add(item);
                            }
                        }
                        break;
                }

            }
            // All changes go out in one write message of type 0/160.
            if (_chg.Count > 0)
            {
                Settings settings = new Settings();
                foreach (BrariZa.Ptcl.Setting s in _chg)
                {
                    settings.Add(s);
                }
                var msg = EvbebexMsg.Encode(0, 160, 13, settings);
                SendMsgToActiveDevice(msg);
                saveSetting = 1;
            }
            else
            {
                // Nothing differs, so nothing is sent and saveSetting stays 0.
                LogInfo = ResourcesHelper.GetResource("error_update_settting_no_update");
            }
        }, window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("->> " + ex));
        /// <summary>
        /// Blanks every field, which SaveSetting treats as unchanged, and resets the reply flag and
        /// the message.
        /// </summary>
        private void Clear()
        {
            saveSetting = 0;
            DsgOc1rd = null;
            Oc2rd = null;
            Oc2rdDelay = null;
            DsgOcDelay = null;
            DsgOcRecDelay = null;
            ChgOc1rd = null;
            ChgOcDelay = null;
            ChgOcRecDelay = null;
            Scd = null;
            ScdDelay = null;
            LogInfo = "";
        }
         
        /// <summary>
        /// Handles both write replies and settings replies; each message goes through both checks.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            //回应
            if (msg.Payload is Response)
            {
                var res = (Response)msg.Payload;
                if ((res.CmdType1 == 0) && (res.CmdType2 == 160))
                {
                    if (saveSetting != 0)
                    {
                        string okText = ResourcesHelper.GetResource("error_update_settting_ok");
                        int okCount = 0;
                        // With result 1, the first element of the response data is the accepted
                        // count, so two of three changes give a message ending " [2/3]". Any other
                        // result shows the same text with a count of 0.
                        if (res.Result == 1)
                        {
                            okCount  = res.RespData[0];
                        }
                        LogInfo = okText + " [" + okCount + "/" + _chg.Count + "]";
                    }
                    // Cleared on every write reply, even when saveSetting is 0, so a later reply
                    // shows a total of 0.
                    _chg.Clear();
                }
            }

            if (msg.Payload is Settings)
            {
                var settings = (Settings)msg.Payload;
                var list = settings.ToList();
                // Each known code sets its field and replaces the remembered object, and other
                // codes are ignored. A later duplicate in the same message wins.
                foreach (var setting in list)
                {
                    if (setting.Code== 77)
                    {
                        DsgOc1rd = setting.Value;
                        _lastValues[77] = setting;
                    }
                    if (setting.Code == 78)
                    {
                        DsgOcDelay = setting.Value;
                        _lastValues[78] = setting;
                    }
                    if (setting.Code == 79)
                    {
                        DsgOcRecDelay = setting.Value;
                        _lastValues[79] = setting;
                    }
                    if (setting.Code == 75)
                    {
                        Oc2rd = setting.Value;
                        _lastValues[75] = setting;
                    }
                    if (setting.Code == 76)
                    {
                        Oc2rdDelay = setting.Value;
                        _lastValues[76] = setting;
                    }
                    if (setting.Code == 80)
                    {
                        ChgOc1rd = setting.Value;
                        _lastValues[80] = setting;
                    }
                    if (setting.Code == 81)
                    {
                        ChgOcDelay = setting.Value;
                        _lastValues[81] = setting;
                    }
                    if (setting.Code == 82)
                    {
                        ChgOcRecDelay = setting.Value;
                        _lastValues[82] = setting;
                    }
                    if (setting.Code == 83)
                    {
                        Scd = setting.Value;
                        _lastValues[83] = setting;
                    }
                    if (setting.Code == 84)
                    {
                        ScdDelay = setting.Value;
                        _lastValues[84] = setting;
                    }
                }

            }
        }
        
        /// <summary>
        /// Connection changes are ignored; fields and remembered values persist across them.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, BrariZa.Dev.Device dev)
        {
        }
        #region 属性
        /// <summary>
        /// Result text for the user: empty after a load, the no-update text, or the accepted count
        /// after a save.
        /// </summary>
        public string LogInfo
        {
            get => Get<string>();
            set => Set(value);
        }
        public string DsgOc1rd
        {
            get => Get<string>();
            set => Set(value);
        }
        public string DsgOcDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        public string DsgOcRecDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Oc2rd
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Oc2rdDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ChgOc1rd
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ChgOcDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ChgOcRecDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Scd
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ScdDelay
        {
            get => Get<string>();
            set => Set(value);
        }
        #endregion
    } 
}
