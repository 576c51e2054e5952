/*
 * Protection flag set, with Raw holding a 16-bit value beside the flags. Every flag starts false.
 */
namespace BrariZa.Ptcl
{
    public class ProtectStatus
    {
        /// <summary>
        /// Sw is not assigned here but also starts false, as the default for bool.
        /// </summary>
        public ProtectStatus()
        {
            OV = false;
            OV_S = false;
            MOS_INVD = false;
            UV = false;
            UV_S = false;
            ChgOC = false;
            DsgOC = false;
            SCD = false;
            ICError = false;
            CloudLock = false;
            BqError = false;
            Ovrd_Alert = false;
            OCD = false;
            DxVolt = false;
            OffLine = false;
        }
        /// <summary>
        /// Raw and the flags are separate properties: setting one does not change the others.
        /// </summary>
        public short Raw { get; set; }
        //单体超压保护
        public bool OV_S { get; set; }
        //整组超压保护
        public bool OV { get; set; }
        //MOS异常
        public bool MOS_INVD { get; set; }
        //单体欠压保护
        public bool UV { get; set; }
        //整组欠压保护
        public bool UV_S { get; set; }
        //充电过流
        public bool ChgOC { get; set; }
        //开关
        public bool Sw { get; set; }
        //放电过流
        public bool DsgOC { get; set; }
        //短路保护
        public bool SCD { get; set; }
        //IC异常
        public bool ICError { get; set; }
        //锁定
        public bool CloudLock { get; set; }
        //采集器异常
        public bool BqError { get; set; }
        //警报
        public bool Ovrd_Alert { get; set; }

        public bool OCD { get; set; }
        //压差保护
        public bool DxVolt { get; set; }
        //离线
        public bool OffLine { get; set; }
    }
}
