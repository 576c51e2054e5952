using System;
using BrariZa.Dev;

namespace BrariZa.Commun.Handler
{
	/// <summary>
	/// 通讯处理接口
	/// </summary>
	public interface CommunHandler
	{
		/// <summary>
		/// 建立连接
		/// </summary>
		void Connect();

		/// <summary>
		/// 断开连接
		/// </summary>
		void Disconnect();

		/// <summary>
		/// 发送数据
		/// </summary>
		/// <param name="devId"></param>
		/// <param name="bytes"></param>
		void Send(String devId, byte[] bytes);
		/// <summary>
		/// 添加连接事件监听器
		/// </summary>
		/// <param name="listener"></param>
		void AddListener(CommunHandlerListener listener);

	}

	/// <summary>
	/// 发往handler的事件类型, 反应设备连接的状态, CentralHandler会大量的使用,
	/// </summary>
	public enum CommunHandlerEvent
	{
		/// <summary>
		/// The channels act on CON_OK, CON_FAILED and DIS_CON and ignore the other values.
		/// </summary>
		DEV_SCAN_START, DEV_SCAN_STOP, DEV_FOUND, CON_OK, CON_FAILED, DIS_CON
	}

	/// <summary>
	/// Both channel types register themselves in their constructor. Each DataReceived chunk may
	/// yield several messages or none.
	/// </summary>
	public interface CommunHandlerListener
	{
		/// <summary>
		/// 通讯处理状态改变
		/// </summary>
		/// <param name="type"></param>
		void HandlerChanged(CommunHandlerEvent type);

		/// <summary>
		/// handler收到数据后触发该事件
		/// </summary>
		/// <param name="data"></param>
		/// <param name="handler"></param>
		void DataReceived(byte[] data, CommunHandler handler);

	}
}
