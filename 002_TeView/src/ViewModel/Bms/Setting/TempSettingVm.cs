/*
 * Reads and writes the BMS temperature protection settings over the communication bus. LoadSetting
 * clears the form and requests a fixed list of setting codes. DataReceived copies the reply into
 * bound string properties and keeps each returned Setting object in _lastValues, keyed by its
 * code. SaveSetting compares each property with those objects, writes the differences into them,
 * collects them in _chg and sends them in one message; the device's acknowledgement reports how
 * many it accepted. Code 108 packs eight 2-bit sensor roles, which ChangeTempFun cycles and
 * UpdateTemp shows. SaveSetting only walks _lastValues, so a code can only be saved after it has
 * been loaded.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using BrariZa.Ptcl;
using BrariZa.Common;
using BrariZa.Commun;
using BrariZa.Model;
using System.IO.Ports;
using BrariZa.Dev;
using TeView.ViewModel.Base;
using Ptcl = BrariZa.Ptcl;

namespace TeView.ViewModel.Bms.Setting
{
    public class TempSettingVm: CommunBusVm
    {
        /// <summary>
        /// Setting objects from the last reply, keyed by code. SaveSetting changes them in place,
        /// so after a save they hold the values that were sent.
        /// </summary>
        private IDictionary<int, Ptcl.Setting> _lastValues = new Dictionary<int, Ptcl.Setting>();
        /// <summary>
        /// Settings sent by the latest save; its count is the denominator in the result text, and
        /// it is emptied when the acknowledgement arrives.
        /// </summary>
        private List<Ptcl.Setting> _chg = new List<Ptcl.Setting>();
        /// <summary>
        /// Role per temperature sensor, 0 to 3, with index 0 being sensor 1.
        /// </summary>
        private List<int> _curTempSts = null;

        /// <summary>
        /// Set to 1 once a save has been sent and reset only by Clear; the save acknowledgement is
        /// reported only while it is non-zero.
        /// </summary>
        private int saveSetting = 0;
        public TempSettingVm()
        {
            // Eight zero roles, so every sensor starts as a gray "--".
            _curTempSts = new List<int> {0,0,0,0,0,0, 0, 0 };
            Clear();
        }

        public ICommand LoadSetting => Cmd() ?? RegCmd(() =>
        {
            Clear();

            // The reply is handled code by code in DataReceived, so the order here does not affect
            // how values land.
            var codes = new short[]{90,91,92,93,94,95,96,97,99,100,102,103,98,101,54,55,108,110,111,112};

            var cds = new SettingCodes();
            cds.AddCodes(codes);
            // The read request uses 161, while the save uses 160; DataReceived matches the save
            // acknowledgement on 0 and 160.
            var req = EvbebexMsg.Encode(0, 161, 13, cds);
            SendMsgToActiveDevice(req);

        }, actionException: (ex) =>
        {
            logger.Error("->> " + ex);
        });


        /// <summary>
        /// The parameter is the 1-based sensor number as text, so "3" selects index 2. The role
        /// cycles 0→1→2→3→0. Text that is not a number, or a number outside 1–8, throws, and the
        /// exception goes to the logging handler.
        /// </summary>
        public ICommand ChangeTempFun => Cmd() ?? RegCmd<object>((sensorNo) =>
        {
            var index = int.Parse(sensorNo.ToString())-1;
            var role = _curTempSts[index] + 1;
            if (role>3)
            {
                role = 0;
            }
            UpdateTemp(index, role);

        }, actionException: (ex) =>
        {
            logger.Error("->> " + ex);
        });

        public ICommand SaveSetting => Cmd() ?? RegCmd(() =>
        {
            LogInfo = "";
            _chg.Clear();
            // Only settings present in the last reply are considered. A code missing from that
            // reply is never sent, even if its field was filled in.
            foreach (var se in _lastValues.Values)
            {
                // For each text field, null or empty means the field is untouched and is skipped.
                // Otherwise the field is compared as a string with the stored value, and a
                // difference is written into the setting object and queued. Because the comparison
                // is textual, "45" and "45.0" count as different.
                switch (se.Code)
                {
                    case 90:
                        if (ChgOT != null && ChgOT!="")
                        {
                            if (ChgOT != se.Value)
                            {
                                se.Value = ChgOT;
                                _chg.Add(se);
                            }
                        }

                        break;
                    case 91:
                        if(ChgOTRec!=null && ChgOTRec != "")
                        {
                            if (ChgOTRec != se.Value)
                            {
                                se.Value = ChgOTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 92:
                        if (ChgUT != null && ChgUT != "")
                        {
                            if (ChgUT != se.Value)
                            {
                                se.Value = ChgUT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 93:
                        if (ChgUTRec != null && ChgUTRec != "")
                        {
                            if (ChgUTRec != se.Value)
                            {
                                se.Value = ChgUTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 94:
                        if (DsgOT != null && DsgOT != "")
                        {
                            if (DsgOT != se.Value)
                            {
                                se.Value = DsgOT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 95:
                        if (DsgOTRec != null && DsgOTRec != "")
                        {
                            if (DsgOTRec != se.Value)
                            {
                                se.Value = DsgOTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 96:
                        if (DsgUT != null && DsgUT != "")
                        {
                            if (DsgUT != se.Value)
                            {
                                se.Value = DsgUT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 97:
                        if (DsgUTRec != null && DsgUTRec != "")
                        {
                            if (DsgUTRec != se.Value)
                            {
                                se.Value = DsgUTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 99:
                        if (MosOT != null && MosOT != "")
                        {
                            if (MosOT != se.Value)
                            {
                                se.Value = MosOT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 100:
                        if (MosOTRec != null && MosOTRec != "")
                        {
                            if (MosOTRec != se.Value)
                            {
                                se.Value = MosOTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 102:
                        if (MosUT != null && MosUT != "")
                        {
                            if (MosUT != se.Value)
                            {
                                se.Value = MosUT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 103:
                        if (MosUTRec != null && MosUTRec != "")
                        {
                            if (MosUTRec != se.Value)
                            {
                                se.Value = MosUTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 104:
                        if (EnvOT != null && EnvOT != "")
                        {
                            if (EnvOT != se.Value)
                            {
                                se.Value = EnvOT;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 105:
                        if (EnvUTDsg != null && EnvUTDsg != "")
                        {
                            if (EnvUTDsg != se.Value)
                            {
                                se.Value = EnvUTDsg;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 106:
                        if (EnvUTChg != null && EnvUTChg != "")
                        {
                            if (EnvUTChg != se.Value)
                            {
                                se.Value = EnvUTChg;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 107:
                        if (EnvOTRec != null && EnvOTRec != "")
                        {
                            if (EnvOTRec != se.Value)
                            {
                                se.Value = EnvOTRec;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 98:
                        if (OTDelay != null && OTDelay != "")
                        {
                            if (OTDelay != se.Value)
                            {
                                se.Value = OTDelay;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 101:
                        if (UTDelay != null && UTDelay != "")
                        {
                            if (UTDelay != se.Value)
                            {
                                se.Value = UTDelay;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 54:
                        if (OTStopBlac != null && OTStopBlac != "")
                        {
                            if (OTStopBlac != se.Value)
                            {
                                se.Value = OTStopBlac;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 55:
                        if (UTStopBlac != null && UTStopBlac != "")
                        {
                            if (UTStopBlac != se.Value)
                            {
                                se.Value = UTStopBlac;
                                _chg.Add(se);
                            }
                        }
                        break;
                    case 108:
                        // Sensor i occupies bits 2i and 2i+1. Example: roles [1,2,0,0,0,0,0,3]
                        // give 1 + (2<<2) + (3<<14) = 1 + 8 + 49152 = 49161.
                        var packed = 0;
                        for(var i=0;i< _curTempSts.Count; i++)
                        {
                            var bits = _curTempSts[i] << i*2;
                            packed += bits;
                        }
                        // DataReceived stores code 108 as the normalised ushort text, so unchanged
                        // roles repack to the same string and are not resent.
                        if (packed.ToString() != se.Value)
                        {
                            se.Value = packed.ToString();
                            _chg.Add(se);
                        }
                        
                        break;
                    case 110:
                        // HotMode is a combo item whose Value is "0", "1" or "2". Its value is
                        // compared and stored instead of free text.
                        if (HotMode!=null)
                        {
                            if (HotMode.Value !=se.Value)
                            {
                                se.Value = HotMode.Value;
                                _chg.Add(se);
                            }
                        }

                        break;
                    case 111:
                        if (HotStart != null && HotStart!="")
                        {
                            if (HotStart != se.Value)
                            {
                                se.Value = HotStart;
                                _chg.Add(se);
                            }
                        }

                        break;
                    case 112:
                        if (HotStop != null && HotStop!="")
                        {
                            if (HotStop != se.Value)
                            {
                                se.Value = HotStop;
                                _chg.Add(se);
                            }
                        }
                        break;
                }
            }

            // With nothing changed, no message is sent and only the localized "no update" text is
            // shown.
            if (_chg.Count > 0)
            {
                var settings = new Settings();
                foreach (var setting in _chg)
                {
                    settings.Add(setting);
                }
                var req = EvbebexMsg.Encode(0, 160, 13, settings);
                SendMsgToActiveDevice(req);
                // Marks that a save is waiting for its acknowledgement so DataReceived will report
                // the result.
                saveSetting = 1;
            } else
            {
                LogInfo = Common.ResourcesHelper.GetResource("error_update_settting_no_update");
            }

        }, actionException: (ex) =>
        {
            logger.Error("->> " + ex);
        });

        /// <summary>
        /// Setting every editable field to null means SaveSetting skips it until a reply fills it
        /// in again. _curTempSts and _lastValues are left as they are, so a save made before the
        /// new reply arrives still compares against the earlier values.
        /// </summary>
        private void Clear()
        {
            saveSetting = 0;
            LogInfo = "";
            ChgOT = null;
            ChgOTRec = null;
            ChgUT = null;
            ChgUTRec = null;

            DsgOT = null;
            DsgOTRec = null;
            DsgUT = null;
            DsgUTRec = null;

            MosOT = null;
            MosOTRec = null;
            MosUT = null;
            MosUTRec = null;

            EnvOT = null;
            EnvOTRec = null;
            EnvUTChg = null;
            EnvUTDsg = null;

            OTDelay = null;
            UTDelay = null;

            OTStopBlac = null;
            UTStopBlac = null;

            HotStart = null;
            HotStop = null;
            LogInfo = "";

            // The list is built only once, on the first call from the constructor. Later calls
            // keep both the list and the current HotMode selection.
            if (HotModeList == null)
            {
                HotModeList = new List<ComboxItem>();
                var name = Common.ResourcesHelper.GetResource("setting_hot_mode_0");
                HotModeList.Add(new ComboxItem(name, "0"));
                name = Common.ResourcesHelper.GetResource("setting_hot_mode_1");
                HotModeList.Add(new ComboxItem(name, "1"));
                name = Common.ResourcesHelper.GetResource("setting_hot_mode_2");
                HotModeList.Add(new ComboxItem(name, "2"));
                HotMode = HotModeList[0];
            }
            // All eight sensor labels go back to gray "--", but _curTempSts keeps its roles until
            // the next code 108 reply.
            var text = "--";
            var color = ColorUtil.EvbebexGray;
            Temp1Color = color;
            Temp1Text = text;
            Temp2Color = color;
            Temp2Text = text;
            Temp3Color = color;
            Temp3Text = text;
            Temp4Color = color;
            Temp4Text = text;
            Temp5Color = color;
            Temp5Text = text;
            Temp6Color = color;
            Temp6Text = text;
            Temp7Color = color;
            Temp7Text = text;
            Temp8Color = color;
            Temp8Text = text;
        }

        /// <summary>
        /// Stores the role and shows it on the sensor's label: 1 as CELL, 2 as MOS, 3 as ENV in
        /// blue, and anything else as gray "--". Index 0–7 maps to Temp1–Temp8. Any other index
        /// throws at the list indexer before the switch is reached.
        /// </summary>
        private void UpdateTemp(int index,int role)
        {
            _curTempSts[index] = role;
            // Callers in this class already pass 0 to 3, since ChangeTempFun wraps and
            // DataReceived masks with 3. This only guards other inputs.
            if (_curTempSts[index] > 3)
            {
                _curTempSts[index] = 0;
            }
            var text = "--";
            var color = ColorUtil.EvbebexGray;
            if (_curTempSts[index]==1)
            {
                color = ColorUtil.EvbebexBlue;
                text = "CELL";
            }
            
            else if (_curTempSts[index] == 2)
            {
                color = ColorUtil.EvbebexBlue;
                text = "MOS";
            }
            else if (_curTempSts[index] == 3)
            {
                color = ColorUtil.EvbebexBlue;
                text = "ENV";
            }
            switch (index)
            {
                case 0:
                    Temp1Color = color;
                    Temp1Text = text;
                    break;
                case 1:
                    Temp2Color = color;
                    Temp2Text = text;
                    break;
                case 2:
                    Temp3Color = color;
                    Temp3Text = text;
                    break;
                case 3:
                    Temp4Color = color;
                    Temp4Text = text;
                    break;
                case 4:
                    Temp5Color = color;
                    Temp5Text = text;
                    break;
                case 5:
                    Temp6Color = color;
                    Temp6Text = text;
                    break;
                case 6:
                    Temp7Color = color;
                    Temp7Text = text;
                    break;
                case 7:
                    Temp8Color = color;
                    Temp8Text = text;
                    break;
            }
        }

        /// <summary>
        /// Handles two payload types from the active device: the acknowledgement of a save and a
        /// list of setting values.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            if (msg.Payload is Response)
            {
                Ptcl.Response p = (Ptcl.Response)msg.Payload;
                // On success, RespData[0] is the number of settings the device accepted; otherwise
                // 0 is shown. Example: 3 accepted out of 4 sent shows "[3/4]". _chg is cleared in
                // either case.
                if (p.CmdType1 == 0 && p.CmdType2 == 160)
                {
                    if (saveSetting != 0)
                    {
                        var okCount = 0;
                        if (p.Result == 1)
                        {
                            okCount = p.RespData[0];
                        }
                        LogInfo = Common.ResourcesHelper.GetResource("error_update_settting_ok")
                                + " ["+ okCount+"/"+_chg.Count+"]";
                    }
                    _chg.Clear();
                }
            }

            if (msg.Payload is Settings)
            {
                Settings settings = (Settings)msg.Payload;
                var list = settings.ToList();
                foreach(var e in list)
                {
                    // Each known code sets its bound property and keeps the Setting object for the
                    // next save. Unknown codes are ignored.
                    if (e.Code == 90)
                    {
                        ChgOT = e.Value;
                        _lastValues[90] = e;
                    }
                    if (e.Code == 91)
                    {
                        ChgOTRec = e.Value;
                        _lastValues[91] = e;
                    }
                    if (e.Code == 92)
                    {
                        ChgUT = e.Value;
                        _lastValues[92] = e;
                    }
                    if (e.Code == 93)
                    {
                        ChgUTRec = e.Value;
                        _lastValues[93] = e;
                    }

                    if (e.Code == 94)
                    {
                        DsgOT = e.Value;
                        _lastValues[94] = e;
                    }
                    if (e.Code == 95)
                    {
                        DsgOTRec = e.Value;
                        _lastValues[95] = e;
                    }
                    if (e.Code == 96)
                    {
                        DsgUT = e.Value;
                        _lastValues[96] = e;
                    }
                    if (e.Code == 97)
                    {
                        DsgUTRec = e.Value;
                        _lastValues[97] = e;
                    }

                    if (e.Code == 99)
                    {
                        MosOT = e.Value;
                        _lastValues[99] = e;
                    }
                    if (e.Code == 100)
                    {
                        MosOTRec = e.Value;
                        _lastValues[100] = e;
                    }
                    if (e.Code == 102)
                    {
                        MosUT = e.Value;
                        _lastValues[102] = e;
                    }
                    if (e.Code == 103)
                    {
                        MosUTRec = e.Value;
                        _lastValues[103] = e;
                    }

                    if (e.Code == 104)
                    {
                        EnvOT = e.Value;
                        _lastValues[104] = e;
                    }
                    if (e.Code == 107)
                    {
                        EnvOTRec = e.Value;
                        _lastValues[107] = e;
                    }
                    if (e.Code == 105)
                    {
                        EnvUTDsg = e.Value;
                        _lastValues[105] = e;
                    }
                    if (e.Code == 106)
                    {
                        EnvUTChg = e.Value;
                        _lastValues[106] = e;
                    }

                    if (e.Code == 98)
                    {
                        OTDelay = e.Value;
                        _lastValues[98] = e;
                    }
                    if (e.Code == 101)
                    {
                        UTDelay = e.Value;
                        _lastValues[101] = e;
                    }

                    if (e.Code == 54)
                    {
                        OTStopBlac = e.Value;
                        _lastValues[54] = e;
                    }
                    if (e.Code == 55)
                    {
                        UTStopBlac = e.Value;
                        _lastValues[55] = e;
                    }

                    if (e.Code == 108)
                    {
                        // The value is truncated to ushort, keeping the low 16 bits, which hold
                        // exactly eight 2-bit roles. The normalised text is written back so the
                        // repacked value in SaveSetting compares equal. Text that is not a number
                        // makes Int32.Parse throw.
                        var raw = Int32.Parse(e.Value);
                        var roles = (ushort)raw;
                        e.Value = roles.ToString();

                        for(var i=0;i<8;i++)
                        {
                            var offs = i * 2;
                            // Example: 49161 gives sensor 1 = 1, sensor 2 = 2 and sensor 8 = 3,
                            // with the rest 0.
                            var val =  ((roles >> offs) & 3);
                            UpdateTemp(i, val);
                        }
                        _lastValues[108] = e;
                    }

                    if (e.Code == 110)
                    {
                        // Any value other than "0", "1" or "2" leaves the current selection
                        // unchanged.
                        if (e.Value=="0")
                        {
                            HotMode = HotModeList[0];
                        } else if (e.Value == "1")
                        {
                            HotMode = HotModeList[1];
                        }
                        else if (e.Value == "2")
                        {
                            HotMode = HotModeList[2];
                        }
                        _lastValues[110] = e;
                    }

                    if (e.Code == 111)
                    {
                        HotStart = e.Value;
                        _lastValues[111] = e;
                    }

                    if (e.Code == 112)
                    {
                        HotStop = e.Value;
                        _lastValues[112] = e;
                    }
                }
            }
        }

        /// <summary>
        /// Connection changes do not affect this form.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            
        }

        /// <summary>
        /// Raw setting text as the device sends it, edited as text in the view; null means not
        /// loaded since the last Clear.
        /// </summary>
        public string ChgOT { get => Get<string>(); set => Set(value); }
        public string ChgOTRec { get => Get<string>(); set => Set(value); }

        public string ChgUT { get => Get<string>(); set => Set(value); }
        public string ChgUTRec { get => Get<string>(); set => Set(value); }

        public string DsgOT { get => Get<string>(); set => Set(value); }
        public string DsgOTRec { get => Get<string>(); set => Set(value); }

        public string DsgUT { get => Get<string>(); set => Set(value); }
        public string DsgUTRec { get => Get<string>(); set => Set(value); }

        public string MosOT { get => Get<string>(); set => Set(value); }
        public string MosOTRec { get => Get<string>(); set => Set(value); }

        public string MosUT { get => Get<string>(); set => Set(value); }
        public string MosUTRec { get => Get<string>(); set => Set(value); }

        public string EnvOT { get => Get<string>(); set => Set(value); }
        public string EnvOTRec { get => Get<string>(); set => Set(value); }


        public string EnvUTDsg { get => Get<string>(); set => Set(value); }
        public string EnvUTChg { get => Get<string>(); set => Set(value); }

        public string OTDelay { get => Get<string>(); set => Set(value); }
        public string UTDelay { get => Get<string>(); set => Set(value); }

        public string OTStopBlac { get => Get<string>(); set => Set(value); }
        public string UTStopBlac { get => Get<string>(); set => Set(value); }

        public string LogInfo { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Color and label pairs for the eight sensor role buttons, driven only by Clear and
        /// UpdateTemp.
        /// </summary>
        public string Temp1Color { get => Get<string>(); set => Set(value); }
        public string Temp1Text { get => Get<string>(); set => Set(value); }

        public string Temp2Color { get => Get<string>(); set => Set(value); }
        public string Temp2Text { get => Get<string>(); set => Set(value); }

        public string Temp3Color { get => Get<string>(); set => Set(value); }
        public string Temp3Text { get => Get<string>(); set => Set(value); }

        public string Temp4Color { get => Get<string>(); set => Set(value); }
        public string Temp4Text { get => Get<string>(); set => Set(value); }

        public string Temp5Color { get => Get<string>(); set => Set(value); }
        public string Temp5Text { get => Get<string>(); set => Set(value); }

        public string Temp6Color { get => Get<string>(); set => Set(value); }
        public string Temp6Text { get => Get<string>(); set => Set(value); }

        public string Temp7Color { get => Get<string>(); set => Set(value); }
        public string Temp7Text { get => Get<string>(); set => Set(value); }

        public string Temp8Color { get => Get<string>(); set => Set(value); }
        public string Temp8Text { get => Get<string>(); set => Set(value); }
        public List<ComboxItem> HotModeList { get => Get<List<ComboxItem>>(); set => Set(value); }
        public ComboxItem HotMode { get => Get<ComboxItem>(); set => Set(value); }
        public string HotStart { get => Get<string>(); set => Set(value); }
        public string HotStop { get => Get<string>(); set => Set(value); }
    }
}
