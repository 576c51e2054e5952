/*
 * Temperature readings and alarm flags for a pack. TempValues holds the readings and TempNo the
 * sensor ids. BmsDataOutputHandler reads the first NtcCount entries of TempValues. Both lists are
 * null until assigned.
 */
using System.Collections.Generic;
using BrariZa.Util;
namespace BrariZa.Ptcl
{
    public class TempStatus
    {
        public static int HIGH = 1;
        public static int LOW = 0;
        public static int INVALID = -1;

        /// <summary>
        /// temperature list
        /// </summary>
        public List<float> TempValues { get; set; }
        /// <summary>
        /// 传感器id
        /// </summary>
        public List<int> TempNo { get; set; }

        public int Status { get; set; }
        //单体放电高温
        public bool CellDsgOT { get; set; }
        //单体充电高温
        public bool CellChgOT { get; set; }
        //单体放电低温
        public bool CellDsgUT { get; set; }
        //单体充电低温保护
        public bool CellChgUT { get; set; }
        //MOS高温
        public bool MosOT { get; set; }
        //MOS低温
        public bool MosUT { get; set; }
        //环境高温
        public bool EnvOT { get; set; }
        //环境低温放电
        public bool EnvDsgUT { get; set; }
        //环境低温充电
        public bool EnvChgUT { get; set; }
        //无效传感器
        public bool InvalidSensor { get; set; }
        //过热
        public bool IsHot { get; set; }
    }
}
