/*
 * Encodes a message and sends it over the bus on the active channel to that channel's active
 * device. If either is missing, the message is dropped.
 */
using BrariZa.Commun;
using BrariZa.Ptcl;
using BrariZa.System;

namespace BrariZa.Tests.Support
{
    /// <summary>What CommunBusVm.SendMsgToActiveDevice does for the view models' commands.</summary>
    public static class ViewSend
    {
        public static void ToActiveDevice(int type1, int type2, Payload payload)
        {
            EvbebexMsg msg = EvbebexMsg.Encode(type1, type2, 13, payload);
            CommunChannel channel = SystemContext.ActiveChannel;
            if (channel != null && channel.ActiveDevice != null)
            {
                // App mode 0 sends with a null identifier; any other mode uses the active device's
                // identifier.
                msg.Identifier = SystemConfig.Ins().AppMode == 0 ? null : channel.ActiveDevice.Identifier;
                SystemContext.CommunBus.Send(channel.Id, msg, 1);
            }
        }
    }
}
