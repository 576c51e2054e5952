/*
 * Drives a firmware upload to the active device of one channel over the bus. StartUpdate loads the
 * firmware bytes and sends the command that puts the device into update mode. The device then asks
 * for data by replying with a byte offset, and MessageReceived answers each reply with the next
 * chunk of up to 512 bytes and a progress event. Devices of other types are first sent to their
 * boot loader, and the update restarts once an echo reports device type 1. UpdateStageHandler
 * needs a subscriber, because it is raised without a null check.
 */
using System;
using BrariZa.Util;
using BrariZa.Data;
using BrariZa.Ptcl;
using BrariZa.Commun;
using BrariZa.Tsk;
using NLog;

namespace BrariZa.Handler
{
	public class SoftUpdateHandler : CommunBusListener
	{

		public delegate void UpdateProgressEventHandler(Object sender,UpdateProgressEventArgs e);
		public event UpdateProgressEventHandler UpdateStageHandler;

		protected Logger logger = LogManager.GetCurrentClassLogger();

		private byte[] BinData;
		private int updateStage = 0;

		private bool _started = false;
		private bool _needAuto = false;

		private Object lckObj = new Object();

		public SoftUpdateHandler()
		{

		}

		private CommunBus bus;

		/// <summary>
		/// Setting the bus registers this handler as its listener; setting it again registers it
		/// again.
		/// </summary>
		public CommunBus CommunBus
		{
			set
			{
				bus = value;
				if (bus != null)
				{
					bus.AddCommunBusListener(this);
				}
			}
		}

		public String BinFile { get; set; }

		public CommunChannel Channel { get;set; }

		public void StartUpdate()
		{
			BinData = HexBinFileUtil.DecryptFile(BinFile);
			if (BinData == null)
			{
				UpdateProgressEventArgs arg = new UpdateProgressEventArgs() { Status = 0,Message = "未知固件程序" };
				UpdateStageHandler(this, arg);
				logger.Error(">> 升级固件无效或者不存在");
				return;
			}
			if(Channel == null || Channel.ActiveDevice == null)
			{
				UpdateProgressEventArgs arg = new UpdateProgressEventArgs() { Status = 0, Message = "未知设备" };
				UpdateStageHandler(this, arg);
				logger.Error(">> 升级未知设备");
				return;
			}

			_started = true;
			DoUpdate();
		}

		/// <summary>
		/// For device type 1, firmware newer than 101 expects a four-byte offset, here zero, with
		/// the enter-update command. Other devices are sent to boot, and the channel's devices and
		/// active device are cleared until an echo arrives.
		/// </summary>
		private void DoUpdate()
		{
			if (Channel.ActiveDevice.DevType == 1)
			{
				//CanBMS 进入升级
				if(Channel.ActiveDevice.SoftVer > 101)
				{
					byte[] offset = new byte[4];
					offset[0] = 0;
					offset[1] = 0;
					offset[2] = 0;
					offset[3] = 0;
					EvbebexMsg enterUpdate = EvbebexMsg.Encode(0, 255, 13, new BytesPayload(offset));
					bus.Send(Channel.Id,enterUpdate,0);
				}
				else
				{
					EvbebexMsg enterUpdate = EvbebexMsg.Encode(0, 255, 13, null);
					bus.Send(Channel.Id, enterUpdate, 0);
				}
				updateStage = 2;
			}
			else
			{
				//485 or can -FAN
				//先自动波特率探测
				EvbebexMsg enterBoot = EvbebexMsg.Encode(0, 2, 13, null);
				bus.Send(Channel.Id, enterBoot, 0);
				Channel.Devices.Clear();
				Channel.ActiveDevice = null;
				updateStage = 1;
				_needAuto = true;
			}	
		}

		public void CommunBusChanged(CommunBusStatus busStatus, string channel, Dev.Device dev)
		{
			return;
		}

		public void MessageReceived(string channel, EvbebexMsg msg)
		{
			lock (lckObj)
			{
				if (!_started)
				{
					return;
				}
				if (Channel.Id != channel || msg == null || msg.Payload == null)
				{
					return;
				}

				Payload payload = msg.Payload;

				if (payload is EchoData)
				{
					EchoData echo = payload as EchoData;
					// Reaching the boot loader shows up as an echo with device type 1, which
					// reruns DoUpdate on its first branch.
					if (_needAuto && echo.DevType == 1)
					{
						_needAuto = false;
						DoUpdate();
					}
					return;
				}
				
				if (msg.Type1 == 0 && msg.Type2 == 0)
				{
					Response rsp = payload as Response;
					if (rsp != null)
					{
						if (rsp.CmdType1 == 0 && rsp.CmdType2 == 255)
						{
							int increBytes = 512;

							byte[] offsetBytes = new byte[4];
							Array.Copy(rsp.RespData, 0, offsetBytes, 0, 4);
							// The requested offset is big-endian, so bytes 00 00 02 00 give 512. A
							// set top bit makes it negative, and the request is ignored.
							int offset = offsetBytes[0] << 24;
							offset |= offsetBytes[1] << 16;
							offset |= offsetBytes[2] << 8;
							offset |= offsetBytes[3] & 0xFF;

							if (offset < 0)
							{
								return;
							}

							// The last chunk is cut to what remains: 1300 firmware bytes at offset
							// 1024 give 276 bytes and progress 1300.
							if (offset + increBytes > BinData.Length)
							{
								increBytes = BinData.Length - offset;
							}
							if (increBytes < 0)
							{
								increBytes = 0;
							}

							UpdateProgressEventArgs progressArgs = new UpdateProgressEventArgs()
							{
								Status = 1,
								TotalBytes = BinData.Length,
								Progress = offset + increBytes
							};
							
							if (BinData != null)
							{
								byte[] data = new byte[increBytes + 4];

								if(Channel.ActiveDevice == null)
								{
									return;
								}

								// Firmware newer than 101 gets the offset echoed in the first four
								// bytes, followed by the data.
								if (Channel.ActiveDevice.SoftVer > 101)
								{
									data[0] = (byte)((offset >> 24) & 0xFF);
									data[1] = (byte)((offset >> 16) & 0xFF);
									data[2] = (byte)((offset >> 8) & 0xFF);
									data[3] = (byte)(offset & 0xFF);
								}
								//升级完成
								if (offset >= BinData.Length ||increBytes == 0)
								{
									progressArgs.Progress = BinData.Length;
									updateStage = 0;
									if (Channel.ActiveDevice.SoftVer <= 101)
									{
										data = null;
									}
									_needAuto = false;
									_started = false;
								}
								else
								{
									try
									{
										if (Channel.ActiveDevice.SoftVer > 101)
										{
											Array.Copy(BinData, offset, data, 4, increBytes);
										}
										else
										{
											Array.Copy(BinData, offset, data, 0, increBytes);
										}
									}
									catch(Exception e) {
										Console.WriteLine(e.Message);
									}
								}

								EvbebexMsg chunk = EvbebexMsg.Encode(0, 255, 13, new BytesPayload(data));
								bus.Send(Channel.Id,chunk,0);
								UpdateStageHandler(this, progressArgs);
							}
						}
					}
				}
			}
		}
	}
}
