/*
 * The contract for a communication channel: identity, the device map and active device, open and
 * close, a prioritized send queue, status and data access, and listener registration.
 */
using System;
using System.Collections.Generic;

using BrariZa.Ptcl;
using BrariZa.Dev;
using BrariZa.Commun.Handler;
using BrariZa.Data;
using BrariZa.Commun.Channel;

namespace BrariZa.Commun
{
	public interface CommunChannel
	{
		

		String Id
		{
			get;
			set;
		}

		Dictionary<String, Device> Devices
		{
			get;
		}

		Device ActiveDevice
		{
			get;
			set;
		}

		// /打开通道
		void Open();


		// /关闭通道
		void Close();

		void Clear();
		/// <summary>
		/// In AbstractCommunChannel, a nonzero priority empties the pending queue before the
		/// message is enqueued.
		/// </summary>
		void SendMsg(EvbebexMsg msg, int priority);
		ChannelStatus Status
		{
			get;
		}
		ChannelData ChannelData
		{
			get;
		}

		CommunHandler CommunHandler
		{
			get;
		}

		/// <summary> /添加监听器 </summary>
		/// <param name="listener"> </param>
		void AddChannelListener(ChannelListener listener);
	}
}
