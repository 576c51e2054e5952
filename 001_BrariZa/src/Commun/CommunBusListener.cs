using BrariZa.Dev;
using BrariZa.Ptcl;

namespace BrariZa.Commun
{
	/// <summary>
	/// 连接总线事件的监听器
	/// </summary>
	public interface CommunBusListener
	{
		/// <summary>
		/// channel状态变化后比如连接成功或者失败会通过改接口事件向上传递
		/// </summary>
		/// <param name="busStatus"></param>
		/// <param name="channel"></param>
		/// <param name="dev"></param>
		void CommunBusChanged(CommunBusStatus busStatus, string channel, Device dev);

		/// <summary>
		/// 当channel收到数据后通知
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="msg"></param>
		void MessageReceived(string channel, Ptcl.EvbebexMsg msg);


	}

	/// <summary>
	/// Members take values 0 to 5 in declaration order, so reordering changes any value stored or
	/// compared as a number.
	/// </summary>
	public enum CommunBusStatus
	{
		/// <summary>
		/// 打开成功
		/// </summary>
		CHANNEL_OPENED,
		/// <summary>
		/// 关闭
		/// </summary>
		CHANNEL_CLOSED,
		/// <summary>
		/// 设备加入事件
		/// </summary>
		CHANNEL_DEV_ADDED,
		/// <summary>
		/// 设备丢失事件
		/// </summary>
		CHANNEL_DEV_LOST,
		/// <summary>
		/// 设备切换事件
		/// </summary>
		CHANNEL_DEV_ACTIVE_CHANGED,
		/// <summary>
		/// 打开失败
		/// </summary>
		CHANNEL_OPEN_FAILED
	}
}
