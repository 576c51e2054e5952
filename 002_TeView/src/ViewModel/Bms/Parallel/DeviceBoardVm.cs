/*
 * View model for one device tile on a parallel board. The displayed values are strings kept
 * through the base class Get/Set, so a missing reading can be shown as "-". The constructor calls
 * Clear, which sets those placeholders and the default colour before any device data arrives. Id
 * and IdStr are plain auto-properties and do not pass through that store.
 */
using BrariZa.Dev;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Parallel
{
    public class DeviceBoardVm : BaseViewModel
    {
        public DeviceBoardVm() : base()
        {
            // Resetting here means a new tile shows placeholders rather than nulls until real
            // device values are assigned.
            Clear();
        }
        /// <summary>
        /// 设备Id，唯一不变
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Id 字符串
        /// </summary>
        public string IdStr { get; set; }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool Selected
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 选中颜色
        /// </summary>
        public string SelectedColor
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 运行状态
        /// </summary>
        public string RunStatus
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 设备ID - BMS设备ID
        /// </summary>
        public string DeviceId
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 电压
        /// </summary>
        public string PackVolt
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 电流
        /// </summary>
        public string Current
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// SOC
        /// </summary>
        public string SOC
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 最高温度
        /// </summary>
        public string MaxTemp
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 故障数
        /// </summary>
        public string WarnNum
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// 清理
        /// </summary>
        public void Clear()
        {
            // Clear can be called again to blank the tile and deselect it, reusing the same
            // instance.
            Selected = false;
            SelectedColor = "#1CB2FC";
            RunStatus = "-";
            // DeviceId is reset to an empty string, not "-", unlike the reading fields.
            DeviceId = "";
            PackVolt = "-";
            Current = "-";
            SOC = "-";
            MaxTemp = "-";
            WarnNum = "-";
        }
    }
}
