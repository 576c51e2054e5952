/*
 * Turns the pack's BmsData and Settings into the display strings of the base-data fields. Each
 * setter stores the object and then rewrites the derived strings, and each of those raises its own
 * PropertyChanged through Set. Clear resets every field except SaveRecCount to "-".
 */
using System.Collections.Generic;
using BrariZa.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Real
{
    /// <summary>
    /// The pack's base data as text: volts, amps and SOC from BmsData (10 mV, mA, 0.01 %),
    /// capacities from settings 25 and 27 (mAh), "-" while there is nothing to show.
    /// </summary>
    public class BaseDataVm : BaseViewModel
    {
        public BaseDataVm()
        {
            // SaveRecCount is set apart because Clear leaves it alone, so a later Clear keeps the
            // saved record count.
            Clear();
            SaveRecCount = "-";
        }

        public string PackVolt { get => Get<string>(); set => Set(value); }
        public string Current { get => Get<string>(); set => Set(value); }
        public string Soc { get => Get<string>(); set => Set(value); }
        public string ResCap { get => Get<string>(); set => Set(value); }
        public string LoopCount { get => Get<string>(); set => Set(value); }
        public string BunchCount { get => Get<string>(); set => Set(value); }
        public string RunStatus { get => Get<string>(); set => Set(value); }
        public string Temps { get => Get<string>(); set => Set(value); }
        public string ProtectCount { get => Get<string>(); set => Set(value); }
        public string RestartCount { get => Get<string>(); set => Set(value); }
        public string DsgCap { get => Get<string>(); set => Set(value); }
        public string ChgCap { get => Get<string>(); set => Set(value); }
        public string SaveRecCount { get => Get<string>(); set => Set(value); }

        public BmsData BDD
        {
            get => Get<BmsData>();
            set
            {
                Set(value);
                // A null BmsData is still stored, but the texts keep their last values; only Clear
                // resets them.
                if (value == null)
                {
                    return;
                }
                // Example: Volt 5230 gives "52.30", Electric 12500 with RunStatus 2 gives
                // "-12.50", and Soc 8650 gives "86.50". The decimal separator follows the current
                // culture.
                PackVolt = (value.Volt / 100f).ToString("f2");
                // RunStatus 2 is discharging, shown with a minus sign as on the device boards.
                Current = (value.RunStatus == 2 ? "-" : "") + (value.Electric / 1000f).ToString("f2");
                Soc = (value.Soc / 100f).ToString("f2");
                ResCap = (value.ResCap / 1000f).ToString("f2");
                LoopCount = value.LoopCount.ToString();
                BunchCount = value.BunchCount.ToString();
                // The resource key is built from the number, so RunStatus 2 looks up
                // "run_status_2".
                RunStatus = ResourcesHelper.GetResource("run_status_" + value.RunStatus);
                ProtectCount = value.ProtectCount.ToString();
                RestartCount = value.RestartCount.ToString();
                // Without temperature values Temps keeps its previous text. Values { 25.3, 26.0 }
                // give "25.3 / 26.0".
                if (value.TempStatus != null && value.TempStatus.TempValues != null)
                {
                    List<string> temps = new List<string>();
                    foreach (float t in value.TempStatus.TempValues)
                    {
                        temps.Add(t.ToString("f1"));
                    }
                    Temps = string.Join(" / ", temps);
                }
            }
        }

        public Settings Settings
        {
            get => Get<Settings>();
            set
            {
                Set(value);
                if (value == null)
                {
                    return;
                }
                // Settings are looked up by number, and a missing one leaves its text as it was.
                BrariZa.Ptcl.Setting dsgCap = value.Get(25);
                if (dsgCap != null)
                {
                    // int.Parse throws on a Value that is not an integer. Only the discharge
                    // capacity loses its minus sign, so -12345 gives "12.345", while the charge
                    // capacity keeps its sign.
                    DsgCap = (int.Parse(dsgCap.Value) / 1000f).ToString("f3").Replace("-", "");
                }
                BrariZa.Ptcl.Setting chgCap = value.Get(27);
                if (chgCap != null)
                {
                    ChgCap = (int.Parse(chgCap.Value) / 1000f).ToString("f3");
                }
            }
        }

        public void Clear()
        {
            PackVolt = "-";
            Current = "-";
            Soc = "-";
            ResCap = "-";
            LoopCount = "-";
            BunchCount = "-";
            RunStatus = "-";
            Temps = "-";
            ProtectCount = "-";
            RestartCount = "-";
            DsgCap = "-";
            ChgCap = "-";
        }
    }
}
