/*
 * Fits a linear correction from measured to real current for the discharge or charge channel of
 * the active device, and writes it back as scaled integers. StartAdParms resets the device
 * coefficients to a=1 and b=0, then reads them back. DataReceived stores those coefficients and
 * fills the measured current from setting 85. Each SubmitParmsCmd stores a real/measured pair in
 * one of five slots shared by two CurAdData rows and refits in CalAB, which composes the
 * least-squares line with the device coefficients; WriteToBmsCmd then sends the result.
 * ChgSelected picks the codes at every request and every reply, so it must not change while a
 * reply is pending.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Model;
using BrariZa.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Setting
{
    public class CurrentAdjustVm : CommunBusVm
    {
        /// <summary>
        /// Slot that the next SubmitParmsCmd fills, from 0 to 4. It reaches 5 after the fifth
        /// sample and wraps to 0 on the next submit, and RemoveLatestCmd steps it back.
        /// </summary>
        private int index = 0;
        #region 自适应额定电流值  

        /// <summary>
        /// Starts a new fitting session: it clears both sample rows, the inputs and the slot index,
        /// then asks the device for the selected mode's coefficients. StartAdParms calls it after
        /// queuing its write, so the read is queued behind that write.
        /// </summary>
        internal void UpdateAdSelect()
        {
            //判断是否选择了放电
            if (DsgSelected && last_ad_sel == 0)
            {
                return;
            }
            last_ad_sel = 0;
            //判断是否选择了充电
            if (ChgSelected && last_ad_sel == 1)
            {
                return;
            }
            last_ad_sel = 1;
             
            //需要初始化数据
            Ad_R = new CurAdData("", "", "", "", "");
            Ad_M = new CurAdData("", "", "", "", "");
            AdList = new List<CurAdData> { Ad_R, Ad_M};
            ErrorInfo = "";
             RealCurrent = "";
            MeasureCurrent = "";
            ParmAB = "";
            index = 0;
            //读取ad 的系数
            LoadParms();
        }
        /// <summary>
        /// Real currents per slot, while Ad_M holds the measured currents for the same slots. CalAB
        /// uses a slot only when its real value is non-empty.
        /// </summary>
        private CurAdData Ad_R = new CurAdData();
        private CurAdData Ad_M = new CurAdData();
        /// <summary>
        /// Fitted gain and offset times 100000, truncated to int; these are what WriteToBmsCmd
        /// sends. Both are 0 until a fit with two or more samples succeeds.
        /// </summary>
        private int ai = 0;
        private int bi = 0;
        /// <summary>
        /// Coefficients last read from the device, divided by 100000. Both start at 0, and while
        /// both are 0 CalAB refuses to fit.
        /// </summary>
        private double ad_a0 = 0;
        private double ad_b0 = 0;

        /// <summary>
        /// Set to 1 by each write; while it is non-zero, a successful write reply shows the update
        /// message. LoadSetting sets it back to 0.
        /// </summary>
        private int saveSetting = 0;
        /// <summary>
        /// Raw value of setting 85 as last received, before the division by 1000.
        /// </summary>
        private double current = 0;
        /// <summary>
        /// -1 until a mode is first chosen, so the first choice of either mode reads its
        /// coefficients.
        /// </summary>
        int last_ad_sel = -1;
        /// <summary>
        /// Starts with two empty rows in AdList and no session; last_ad_sel stays -1 until
        /// UpdateAdSelect runs.
        /// </summary>
        public CurrentAdjustVm() {
            RealCurrent = "";
            MeasureCurrent = "";
            AdList = new List<CurAdData>();
            Ad_R = new CurAdData("", "", "", "", "");
            Ad_M = new CurAdData("", "", "", "", "");
            ErrorInfo = "";
            AdList.Add(Ad_R);
            AdList.Add(Ad_M);
            DsgSelected = false;
            StartedAd = false;
        }

        //读取ad 的系数
        private void LoadParms() {
            // Discharge a/b codes. Message type 161 requests these codes, and the values are
            // picked up in DataReceived. Priority 0 keeps a write that is still queued, such as
            // Start's, and the read follows it.
            short[] codes = { 124, 126 };
            if (ChgSelected)
            {
                // Charge mode uses codes 129 and 131 instead. DataReceived picks its codes from
                // ChgSelected when the reply arrives, so the mode must stay the same until then.
                codes = new short[] { 129, 131 };
            }
            
            var cds = new SettingCodes();
            cds.AddCodes(codes);
            var msg = EvbebexMsg.Encode(0, 161, 13, cds);
            SendMsgToActiveDevice(msg, 0);
        }
        /// <summary>
        /// Rows shown to the user, real first and measured second. Every change assigns a new list
        /// holding the same two row objects rather than editing this one.
        /// </summary>
        public List<CurAdData> AdList
        {
            get => Get<List<CurAdData>>();
            set => Set(value);
        }

        //是否选择了放电
        public bool DsgSelected
        {
            get;
            set;
        }
        /// <summary>
        /// Like DsgSelected, a plain auto-property with no change notification. When true it
        /// selects codes 129 and 131 for every read, write and reply in this class.
        /// </summary>
        public bool ChgSelected
        {
            get;
            set;
        }
        /// <summary>
        /// 计算a/b
        /// </summary>
        private void CalAB()
        {
            // Collects the pair from every slot whose real value is set. The measured value of the
            // same slot is parsed along with it and throws if that value is empty or not a number,
            // so both must be filled together, as SubmitParmsCmd does.
            List<double> ms= new List<double> ();
            List<double> rs = new List<double>();
            if (Ad_R.V1!=null && Ad_R.V1 != "")
            {
                ms.Add(double.Parse(Ad_M.V1));
                rs.Add(double.Parse(Ad_R.V1));
            }
            if (Ad_R.V2 != null && Ad_R.V2 != "")
            {
                ms.Add(double.Parse(Ad_M.V2));
                rs.Add(double.Parse(Ad_R.V2));
            }
            if (Ad_R.V3 != null && Ad_R.V3 != "")
            {
                ms.Add(double.Parse(Ad_M.V3));
                rs.Add(double.Parse(Ad_R.V3));
            }
            if (Ad_R.V4 != null && Ad_R.V4 != "")
            {
                ms.Add(double.Parse(Ad_M.V4));
                rs.Add(double.Parse(Ad_R.V4));
            }
            if (Ad_R.V5 != null && Ad_R.V5 != "")
            {
                ms.Add(double.Parse(Ad_M.V5));
                rs.Add(double.Parse(Ad_R.V5));
            }
            // This check runs after collecting the pairs: with no device coefficients read yet,
            // the fit stops here and keeps the previous ai, bi, Ad_A and Ad_B.
            if (ad_a0==0 && ad_b0==0)
            {
                ErrorInfo = ResourcesHelper.GetResource("error_current_input_null");
                return;
            }
            if (ms.Count <= 0)
            {
                ErrorInfo = ResourcesHelper.GetResource("error_current_input_null");
                ai = 0;
                bi = 0;
                Ad_A = "0";
                Ad_B = "0";
                return;
            }
            // One pair cannot fix a line, so the result is reset to 0, which also stops
            // WriteToBmsCmd from sending.
            if (ms.Count < 2)
            {
                ai = 0;
                bi = 0;
                Ad_A = "0";
                Ad_B = "0";
                return;
            }
            // Ordinary least squares with measured as x and real as y. Example: pairs (1,2) and
            // (2,4) give x=3, y=6, xy=10 and x2=5, so a=(20-18)/(10-9)=2 and b=(30-30)/1=0.
            double x = 0;
            double y = 0;
            double xy = 0;
            double x2 = 0;
            double a = 0;
            double b = 0;
            for (int i=0;i < rs.Count; i++)
            {
                //Σxi=x
                x = x + ms[i];
                //Σyi=y 
                y = y + rs[i];
                //Σxiyi=xy
                xy = xy + (ms[i] * rs[i]);
                //Σxi*xi=x2
                x2 = x2 + (ms[i] * ms[i]);
            }
            //a'=(n*xy-x*y)/(n*x2-x*x)
            a = (ms.Count * xy - x * y) / (ms.Count * x2 - x * x);
            //b'=(x2*y-x*xy)/(n*x2-x*x)
            b = (x2 * y - x * xy) / (ms.Count * x2 - x * x);
            // If every measured value is the same, both numerators and both denominators are 0 and
            // the results are NaN. In that case nothing is updated and the previous fit stays.
            if (!double.IsNaN(a) && !double.IsNaN(b))
            {
                ErrorInfo = "";
                // b uses a before it is scaled by a0. Example: pairs (m=1, r=2) and (2, 4) fit to
                // a=2, b=0. With a0=2 and b0=0.5 this gives a=4 and b=1, written as 400000 and
                // 100000.
                b = a * ad_b0 + b;
                a = a * ad_a0;
                // The cast truncates toward zero, so a=1.999999 gives 199999.9, which is stored as
                // 199999.
                ai = (int)(a * 100000.0);
                bi = (int)(b * 100000.0);
                Ad_A = a.ToString("f5");
                Ad_B = b.ToString("f5");
            }
            
        }
        #endregion

        #region 命令处理
        /// <summary>
        /// 开始自适应
        /// </summary>
        public ICommand StartAdParms => Cmd()?? RegCmd(() => {

            // Writes a=100000 and b=0, which read back as 1.0 and 0.0. UpdateAdSelect then
            // requests the coefficients again, queued behind the write.
            var setting_a = SettingUtil.CreateByCode(124, CellType.LI_O2, "100000");
            var setting_b = SettingUtil.CreateByCode(126, CellType.LI_O2, "0");
            if (ChgSelected)
            {
                setting_a = SettingUtil.CreateByCode(129, CellType.LI_O2, "100000");
                setting_b = SettingUtil.CreateByCode(131, CellType.LI_O2, "0");
            }

            //把需要修改的配置项打包  
            var settings = new Settings();
            settings.Add(setting_a);
            settings.Add(setting_b);
            var msg = EvbebexMsg.Encode(0, 160, 13, settings);
            SendMsgToActiveDevice(msg);
            // Marks the write so that its reply shows the update message.
            saveSetting = 1;
            UpdateAdSelect();
            // StartedAd stays true until WriteToBmsCmd sends a fit.
            StartedAd = true;
        },  window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("[ERROR]:" + ex));

 
        /// <summary>
        /// 写入到Bms中
        /// </summary>
        public ICommand WriteToBmsCmd => Cmd()?? RegCmd(() =>
        {
            ErrorInfo = null;
            // Nothing is written while the scaled gain is zero, which is the state left by fewer
            // than two samples or by a reset. A zero offset is a valid fit.
            if (ai == 0)
            {
                return;
            }
           
            var setting_a = SettingUtil.CreateByCode(124, CellType.LI_O2, ai.ToString());
            var setting_b = SettingUtil.CreateByCode(126, CellType.LI_O2, bi.ToString());
            if (ChgSelected)
            {
                setting_a = SettingUtil.CreateByCode(129, CellType.LI_O2, ai.ToString());
                setting_b = SettingUtil.CreateByCode(131, CellType.LI_O2, bi.ToString());
            }

            //把需要修改的配置项打包
            var settings = new Settings();
            settings.Add(setting_a);
            settings.Add(setting_b);
            var msg = EvbebexMsg.Encode(0, 160, 13, settings);
            SendMsgToActiveDevice(msg);
            saveSetting = 1;
            // Ends the session. The fitted values stay in ai and bi, so writing again resends
            // them.
            StartedAd = false;
        }, window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("[ERROR]:" + ex));

        /// <summary>
        /// Only clears the write flag and the message and sends no request, so write replies show
        /// no update text until the next write.
        /// </summary>
        public ICommand LoadSetting => Cmd()?? RegCmd(() =>
        {
            saveSetting = 0;
            ErrorInfo = "";
        }, window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("[ERROR]" + ex));
        #endregion
        /// <summary>
        /// Steps the slot index back, empties that slot in both rows, then refits. From index 3,
        /// after three samples, it clears slot 2; from index 0 it wraps to 4, so the next
        /// submission fills slot 4.
        /// </summary>
        public ICommand RemoveLatestCmd => Cmd() ?? RegCmd(() => {
            index--;
            if (index < 0)
            {
                index = 4;
            }
            switch (index)
            {
                case 0:
                    Ad_R.V1 = "";
                    Ad_M.V1 = "";
                    break;
                case 1:
                    Ad_R.V2 = "";
                    Ad_M.V2 = "";
                    break;
                case 2:
                    Ad_R.V3 = "";
                    Ad_M.V3 = "";
                    break;
                case 3:
                    Ad_R.V4 = "";
                    Ad_M.V4 = "";
                    break;
                case 4:
                    Ad_R.V5 = "";
                    Ad_M.V5 = "";
                    break;
            }
            // ParmAB is not rebuilt here, so it keeps the text from the last submission while Ad_A
            // and Ad_B change.
            AdList = new List<CurAdData>(){Ad_R,Ad_M };
            CalAB();
        },window: TimeSpan.FromMilliseconds(300), onException: (ex) => logger.Error("[ERROR]:" + ex));

        public ICommand SubmitParmsCmd => Cmd() ?? RegCmd(() => {
            if (RealCurrent == null || RealCurrent=="" || MeasureCurrent==null || MeasureCurrent=="")
            {
                ErrorInfo = ResourcesHelper.GetResource("error_current_input_null");
                return;
            }
            // Pairs with opposite signs are rejected, but a zero on either side passes.
            // Non-numeric text throws here, and the handler asks for the currents again.
            if ((double.Parse(MeasureCurrent) * double.Parse(RealCurrent))<0)
            {
                ErrorInfo = ResourcesHelper.GetResource("error_current_input_is_neg");
                return;
            }
            // After five samples the index is 5, so the sixth sample overwrites slot 0 and the
            // slots act as a ring.
            if (index> 4)
            {
                index = 0;
            }
            switch (index)
            {
                case 0:
                    Ad_R.V1 = RealCurrent;
                    Ad_M.V1 = MeasureCurrent;
                    break;
                case 1:
                    Ad_R.V2 = RealCurrent;
                    Ad_M.V2 = MeasureCurrent;
                    break;
                case 2:
                    Ad_R.V3 = RealCurrent;
                    Ad_M.V3 = MeasureCurrent;
                    break;
                case 3:
                    Ad_R.V4 = RealCurrent;
                    Ad_M.V4 = MeasureCurrent;
                    break;
                case 4:
                    Ad_R.V5 = RealCurrent;
                    Ad_M.V5 = MeasureCurrent;
                    break;
            }
            AdList = new List<CurAdData>() { Ad_R, Ad_M };
            index++;
            CalAB();
            // If CalAB returned early, this shows the previous Ad_A and Ad_B.
            ParmAB = "a: "+Ad_A+ " , b: "+Ad_B;
        }, window: TimeSpan.FromMilliseconds(300), onException: (ex) =>
        {
            // Any exception, including a parse failure inside CalAB, is reported as missing input.
            Console.WriteLine("-->> " + ex);
            ErrorInfo = ResourcesHelper.GetResource("error_current_input_null");
        });
        /// <summary>
        /// Handles replies to write messages of type 0/160. A result above 0 shows the update
        /// message only when saveSetting was set by a write. saveSetting is not cleared here, so
        /// later write replies show the message too.
        /// </summary>
        internal void CmdResponse(Response cmdResp)
        {
            //写入电流系数回应
            if ((cmdResp.CmdType1 == 0) && (cmdResp.CmdType2 == 160))
            {
                if (cmdResp.Result > 0)
                {
                    if (saveSetting != 0)
                    {
                        ErrorInfo = ResourcesHelper.GetResource("error_update_settting_ok");
                    }
                }
                
            }

        }

        /// <summary>
        /// Both checks run on every message. Settings replies are matched by the codes of the mode
        /// selected at the time of arrival, and setting 85 fills the measured current for the next
        /// submission.
        /// </summary>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            
            //回应
            if (msg.Payload is Response)
            {
                CmdResponse((Response)msg.Payload);
            }
            if (msg.Payload is Settings)
            {
                var settings = (Settings)msg.Payload;
                var list = settings.ToList();
                int ad_code_a = 124;
                int ad_code_b = 126;
                if (ChgSelected)
                {
                    ad_code_a = 129;
                    ad_code_b = 131;
                }
                foreach (var setting in list)
                {
                    if (setting.Code==85)
                    {
                        current = double.Parse(setting.Value);
                        if (current != 0)
                        {
                            // The raw value is divided by 1000, so 1500 becomes "1.5".
                            MeasureCurrent = (current/ 1000).ToString();
                        }
                        else
                        {
                            MeasureCurrent = "0";
                        }
                    }
                    if (setting.Code== ad_code_a)
                    {
                        // Device values are scaled by 100000, so 100000, as left by StartAdParms,
                        // reads as 1.00000.
                        ad_a0 = double.Parse(setting.Value) / 100000.0;
                        Ad_A = ad_a0.ToString("f5");
                    }
                    if (setting.Code == ad_code_b)
                    {
                        ad_b0 = double.Parse(setting.Value) / 100000.0;
                        Ad_B = ad_b0.ToString("f5");
                        // ParmAB is rebuilt only when the offset arrives, so it pairs the offset
                        // with whichever gain was stored last.
                        ParmAB = "a: " + Ad_A + " , b: " + Ad_B;

                    }
                }
            }
        }

        /// <summary>
        /// Connection changes are ignored; samples and coefficients persist across them.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, BrariZa.Dev.Device dev)
        {
        }
        #region 属性
        //实际电流
        public string RealCurrent
        {
            get => Get<string>();
            set => Set(value);
        }
        //测量电流
        public string MeasureCurrent
        {
            get => Get<string>();
            set => Set(value);
        }
        //A
        public string Ad_A
        {
            get => Get<string>();
            set => Set(value);
        }
        public string Ad_B
        {
            get => Get<string>();
            set => Set(value);
        }
        public string ErrorInfo
        {
            get=>Get<string>();
            set=>Set(value);
        }
        public string ParmAB
        {
            get => Get<string>();
            set=>Set(value);
        }
        private bool start_ad = false;
        /// <summary>
        /// Raises its change notice by name itself rather than through Set. It is true from
        /// StartAdParms until WriteToBmsCmd.
        /// </summary>
        public bool StartedAd
        {
            get {
                return start_ad;
            }
            set {
                start_ad = value;
                OnPropertyChanged("StartedAd");
            }
        }
        #endregion
    }




}
