/*
 * A channel built on a handler passed in by the caller. It registers itself as that handler's
 * listener, forwards received bytes to the base decoder and maps handler connection events to
 * channel statuses.
 */
using BrariZa.Commun.Handler;

namespace BrariZa.Commun.Channel
{
	// CAN总线通道, CAN的ER值: 0x01
	// 通过CAN总线透传给下级串口设备
	public class CanbusChannel : AbstractCommunChannel, CommunHandlerListener
	{

		/// <summary>
		/// handler must be non-null, because the constructor registers with it at once.
		/// </summary>
		public CanbusChannel(string id, CommunHandler handler) : base(id)
		{
			this.handler = handler;
			this.handler.AddListener(this);
		}

		public void DataReceived(byte[] data, CommunHandler handler)
		{
			fireChannelDataReceivedEvent(data);
		}

		/// <summary>
		/// CON_OK, DIS_CON and CON_FAILED are mapped to OPEND, CLOSED and OPEN_FAILED.
		/// </summary>
		public void HandlerChanged(CommunHandlerEvent type)
		{
			// OPEND starts or restarts the device checker, and CLOSED clears devices and tasks in
			// the base class.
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
