/*
 * Holds five text slots for one row of calibration samples. CurrentAdjustVm keeps one instance for
 * real currents and one for measured currents, and fills slot n of both together.
 */
namespace TeView.ViewModel.Bms.Setting
{
    public class CurAdData
    {
        public string V1 { get; set; }
        public string V2 { get; set; }
        public string V3 { get; set; }
        public string V4 { get; set; }
        public string V5 { get; set; }

        public CurAdData()
        {
        }

        public CurAdData(string v1, string v2, string v3, string v4, string v5)
        {
            this.V1 = v1;
            this.V2 = v2;
            this.V3 = v3;
            this.V4 = v4;
            this.V5 = v5;
        }
        public void Clear()
        {
            V1 = "";
            V2 = "";
            V3 = "";
            V4 = "";
            V5 = "";
        }

    }
    
}
