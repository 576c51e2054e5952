/*
 * A channel built on a handler passed in by the caller. It registers itself as that handler's
 * listener, forwards received bytes to base decoding and maps handler connection events to
 * statuses.
 */
using BrariZa.Commun.Handler;

namespace BrariZa.Commun.Channel
{
    //通过串口直连设备
	public class SerialPortChannel : AbstractCommunChannel, CommunHandlerListener
	{

		/// <summary>
		/// handler must be non-null, because the constructor registers with it at once.
		/// </summary>
		public SerialPortChannel(string id, CommunHandler handler) : base(id)
		{
			this.handler = handler;
			this.handler.AddListener(this);
		}

		public void DataReceived(byte[] data, CommunHandler handler)
		{
			fireChannelDataReceivedEvent(data);
		}

		/// <summary>
		/// CON_FAILED is passed on as OPEN_FAILED; other handler events leave the channel status unchanged.
		/// </summary>
		public void HandlerChanged(CommunHandlerEvent type)
		{
			// CON_OK raises OPEND, which starts the device checker, and DIS_CON raises CLOSED,
			// which clears devices and tasks.
			if (type == CommunHandlerEvent.CON_OK)
			{
				fireChannelEvent(ChannelStatus.OPEND, null);
			}
			else if (type == CommunHandlerEvent.DIS_CON)
			{
				fireChannelEvent(ChannelStatus.CLOSED, null);
			}
			else if (type == CommunHandlerEvent.CON_FAILED)
			{
				fireChannelEvent(ChannelStatus.OPEN_FAILED, null);
			}
		}
	}
}
