/*
 * Plain property holders for connection settings and results: whether a link connected, its method
 * and baud rate, echoed device data, CAN addressing for a bound connection, and display names for
 * method and baud rate choices.
 */
using System;
using BrariZa.Ptcl;

namespace BrariZa.Commun
{
	public class ConnectEventArgs :EventArgs
	{

		public Boolean Connected { get; set; }
		
		public String Method { get; set; }
		
		public int BaudRate { get; set; }
		
		public EchoData EchoData { get; set; }

		public String ExMsg { get; set; }
	}

	/**
	* 绑定连接信息
	*/
	public class ConnectInfo
	{

		public String Name { get; set; }

		public String Method { get; set; }

		public int BaudRate { get; set; }

		public int CanDevType { get; set; }

		public int CanDevId { get; set; }

		public int CanId { get; set; }
	}

	public class ConnectParm
	{
		public String Method { get; set; }

		public String MethodName { get; set; }

		public int BaudRate { get; set; }

		public String BaudRateName { get; set; }
	}
}
