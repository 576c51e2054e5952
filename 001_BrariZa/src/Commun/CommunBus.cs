/*
 * Routes traffic between registered communication channels and the rest of the program. Channels
 * are kept by Id, and Send looks one up and hands it the message; when the Id is unknown, it does
 * nothing. As the channels' listener, the bus maps raw channel status to bus status, keeps
 * SystemContext.ActiveChannel pointing at an open channel, and passes events on to its own
 * listeners. Each received message is recorded in the DataCenter before it reaches the listeners,
 * so a listener that reads the data center already sees that message.
 */
using System.Collections.Generic;
using BrariZa.Ptcl;
using BrariZa.Util;
using BrariZa.Commun.Channel;
using System;
using BrariZa.System;
using BrariZa.Tsk;
using BrariZa.Data;
using NLog;

namespace BrariZa.Commun
{
	/// <summary>
	/// Communicator Bus use to connect and disconnect channel
	/// </summary>
	public class CommunBus : ChannelListener
	{
		private TaskCenter taskCenter;

		private DataCenter dataCenter;

		public CommunBus(TaskCenter taskCenter,DataCenter dataCenter)
		{
			this.dataCenter = dataCenter;
			this.taskCenter = taskCenter;
		}

		private List<CommunBusListener> listeners = new List<CommunBusListener>();

		private Dictionary<String, CommunChannel> channels = new Dictionary<string, CommunChannel>();

		/// <summary>
		/// The bus subscribes to the channel before storing it. Dictionary.Add throws if a channel
		/// with the same Id is already registered, and a null channel is ignored.
		/// </summary>
		public void AddChannel(CommunChannel chl)
		{
			if(chl != null)
			{
				chl.AddChannelListener(this);
				channels.Add(chl.Id, chl);
			} 
		}

		/// <summary>
		/// Wraps the two type codes, version and payload in a new message and sends it through the
		/// overload below.
		/// </summary>
		public void Send(String channel,int type1,int type2,int version,Payload payload,int priority)
		{
			EvbebexMsg msg = new EvbebexMsg();
			msg.Type1 = type1;
			msg.Type2 = type2;
			msg.Version = version;
			msg.Payload = payload;
			Send(channel, msg, priority);
		}

		public void Send(String channel,EvbebexMsg msg,int priority)
		{
			CommunChannel chl = GetChannel(channel);
			if(chl != null)
			{
				chl.SendMsg(msg, priority);
			}
		}

		/// <summary>
		/// Returns null for an unknown Id; a null Id makes the dictionary lookup throw.
		/// </summary>
		public CommunChannel GetChannel(String id)
		{
			if(channels.ContainsKey(id))
			{
				return channels[id];
			}
			return null;
		}


		public void RemoveOtherExcludeChl(String chl_id)
		{
			// Closes every registered channel but chl_id and keeps only that one in the map.
			CommunChannel kept = GetChannel(chl_id);
			foreach (String id in channels.Keys) {
				if (id != chl_id && channels[id] != null) {
					channels[id].Close ();
				}
			}
			channels.Clear ();
			if (kept != null) {
				channels.Add(chl_id, kept);
			}
		}

		/// <summary>
		/// While no channel is active, the first one to open becomes active. Closing the active
		/// channel clears it, so the next channel to open takes over. Any status not matched below
		/// is dropped without notifying listeners.
		/// </summary>
		public void ChannelChanged(ChannelStatus status, string channel, BrariZa.Dev.Device dev)
		{
			Boolean ignore = false;
			CommunBusStatus busStatus = CommunBusStatus.CHANNEL_CLOSED;

			if(status == ChannelStatus.OPEND)
			{
				busStatus = CommunBusStatus.CHANNEL_OPENED;

				if(SystemContext.ActiveChannel == null )
				{
					SystemContext.ActiveChannel = GetChannel(channel);
				}
			}
			else if(status == ChannelStatus.CLOSED)
			{
				busStatus = CommunBusStatus.CHANNEL_CLOSED;
				if(SystemContext.ActiveChannel != null && SystemContext.ActiveChannel.Id == channel)
				{
					SystemContext.ActiveChannel = null;
				}
			}
			else if(status == ChannelStatus.DEV_CON_OK)
			{
				busStatus = CommunBusStatus.CHANNEL_DEV_ADDED;
			}
			else if(status == ChannelStatus.DEV_DIS_CON)
			{
				busStatus = CommunBusStatus.CHANNEL_DEV_LOST;
			}
			else if(status == ChannelStatus.DEV_ACTIVE_CHANGED)
			{
				busStatus = CommunBusStatus.CHANNEL_DEV_ACTIVE_CHANGED;
			}
			else if(status == ChannelStatus.OPEN_FAILED)
			{
				busStatus = CommunBusStatus.CHANNEL_OPEN_FAILED;
			}
			else
			{
				ignore = true;
			}

			if(!ignore)
			{
				foreach(CommunBusListener listener in listeners)
				{
					listener.CommunBusChanged(busStatus, channel, dev);
				}
			}
		}

		public void MessageReceived(string channel, EvbebexMsg msg)
		{
			if(msg != null)
			{
				dataCenter.AddData(channel, msg);
				foreach(CommunBusListener listener in listeners)
				{
					listener.MessageReceived(channel, msg);
				}
			}
		}

		public void AddCommunBusListener(CommunBusListener listener)
		{
			// No duplicate check; a listener added twice receives every event twice. A new list, so
			// an event being delivered on a port thread keeps enumerating the old one.
			List<CommunBusListener> added = new List<CommunBusListener>(listeners);
			added.Add(listener);
			listeners = added;
		}

	}
}
