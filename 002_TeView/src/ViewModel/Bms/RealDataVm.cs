/*
 * Feeds BMS payloads from the active device of the active channel into four child view models and
 * clears them on connection events. The four properties must be assigned before bus events arrive,
 * because both overrides use them without null checks. DataReceived filters by channel and device,
 * then routes each payload type to the children that use it. ConnectChanged clears the displays
 * when the active device changes, when the active device is lost, or when the channel closes.
 */
using NLog;
using System.Windows;
using System.Windows.Threading;
using BrariZa.Commun;
using BrariZa.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;
using BrariZa.System;
using BrariZa.Dev;
using TeView.ViewModel.Bms.Real;
namespace TeView.ViewModel.Bms
{
    public class RealDataVm : CommunBusVm
    {
        
        public RealDataVm()
        {
        }

        public VoltChartVm VoltChartVm { get; set; }
        public VoltCurrentChartVm VoltCurrentChartVm { get; set; }
        public BaseDataVm BaseDataVm { get; set; }
        public WarnStatusVm WarnStatusVm { get; set; }

        /// <summary>
        /// Set back to null when the displays are cleared for a lost device or a closed channel.
        /// </summary>
        private Device lastDev = null;

        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            // A change of active device clears the displays but keeps lastDev, unlike a lost device or a closed channel.
            if (busStatus == CommunBusStatus.CHANNEL_DEV_ACTIVE_CHANGED)
            {
                BaseDataVm.Clear();
                VoltChartVm.Clear();
                WarnStatusVm.Clear();

            }
            else if (busStatus == CommunBusStatus.CHANNEL_DEV_LOST)
            {
                var activeChannel = SystemContext.ActiveChannel;
                // A lost device clears the displays only when it is the active device of the
                // active channel; losses elsewhere are ignored.
                if (activeChannel != null && activeChannel.Id == channel)
                {
                    if (activeChannel.ActiveDevice != null && activeChannel.ActiveDevice.Identifier == dev.Identifier)
                    {
                        BaseDataVm.Clear();
                        VoltChartVm.Clear();
                        WarnStatusVm.Clear();
                        lastDev = null;
                    }
                }
            }
            else if(busStatus == CommunBusStatus.CHANNEL_CLOSED)
            {
                // Closing clears the displays whichever channel is named.
                BaseDataVm.Clear();
                VoltChartVm.Clear();
                WarnStatusVm.Clear();
                lastDev = null;
            }
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            // Drops null messages, messages with no payload, and messages from any channel other
            // than the active one.
            if (msg == null || msg.Payload == null || SystemContext.ActiveChannel == null || SystemContext.ActiveChannel.Id != channel)
                return;
            var dev = SystemContext.ActiveChannel.ActiveDevice;
            // Only the active channel's messages count. With DevType 1, messages from any
            // identifier are accepted. Otherwise the identifier must match the active device.
            if (dev != null && (dev.DevType == 1 || dev.Identifier == msg.Identifier))
            {
                // BmsData goes to all four view models, volt data only to the cell chart, and
                // Settings only to the base data.
                if (msg.Payload is BmsData)
                {
                    BmsData bdd = (BmsData)msg.Payload;
                    BaseDataVm.BDD = bdd;
                    VoltChartVm.BDD = bdd;
                    WarnStatusVm.BDD = bdd;
                    VoltCurrentChartVm.BDD = bdd;
                }
                if (msg.Payload is BmsVoltsData)
                {
                    BmsVoltsData bvd = (BmsVoltsData)msg.Payload;
                    // Cell voltage data updates only the cell voltage chart.
                    VoltChartVm.BIDD = bvd;
                }
                if (msg.Payload is Settings)
                {
                    Settings settings = (Settings)msg.Payload;
                    BaseDataVm.Settings = settings;
                    
                }
            }
        }

    }
}
