using NLog;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.JsonModel;

namespace TeView.ViewModel.Base
{
    /// <summary>
    /// Subclasses receive bus events through DataReceived and ConnectChanged.
    /// </summary>
    public abstract class CommunBusVm: BaseViewModel,CommunBusListener
    {
        protected  Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Registration happens before the subclass constructor body runs, so callbacks may reach a
        /// partly built subclass.
        /// </summary>
        public CommunBusVm() {
            CommunBus = SystemContext.CommunBus;
            CommunBus.AddCommunBusListener(this);
         }
        public CommunBus CommunBus { get; set; }

        /// <summary>
        /// With no active channel or device, the message is dropped silently. A priority of 0 queues
        /// the message behind those already waiting.
        /// </summary>
        protected void SendMsgToActiveDevice(EvbebexMsg msg, int priority = 1) {
            CommunChannel channel = SystemContext.ActiveChannel;
            if (channel != null && channel.ActiveDevice!=null)
            {
                // Mode 0 sends with no device identifier.
                if (SystemConfig.Ins().AppMode == AppModeEnum.Single)
                {//清空设备ID
                    msg.Identifier = null;
                }
                else
                {
                    msg.Identifier = channel.ActiveDevice.Identifier;
                }
                CommunBus.Send(SystemContext.ActiveChannel.Id, msg, priority);
            }
        }

        /// <summary>
        /// 通信状态改变
        /// </summary>
        /// <param name="busStatus"></param>
        /// <param name="channel"></param>
        /// <param name="dev"></param>
        public void CommunBusChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            ConnectChanged(busStatus, channel, dev);
        }

        /// <summary>
        /// 接收到消息
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="msg"></param>
        public void MessageReceived(string channel, EvbebexMsg msg)
        {
            // DataReceived therefore never gets a null message.
            if(msg != null)
            {
                DataReceived(channel, msg);
            }
        }

        protected abstract void DataReceived(string channel, EvbebexMsg msg);
        protected abstract void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev);

        
    }
}
