/*
 * The callbacks a channel raises: ChannelChanged on status and device events, and MessageReceived
 * for each decoded message.
 */
using System;
using BrariZa.Dev;
using BrariZa.Ptcl;

namespace BrariZa.Commun.Channel
{
	public interface ChannelListener
	{
		void ChannelChanged(ChannelStatus status, String channel, Device dev);
		void MessageReceived(String channel, EvbebexMsg msg);
	}

	public enum ChannelStatus
	{
		OPEND, CLOSED, SUSPEND, DEV_CON_OK, DEV_DIS_CON, DEV_ACTIVE_CHANGED, OPEN_FAILED
    }
}
