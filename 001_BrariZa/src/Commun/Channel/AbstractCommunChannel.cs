/*
 * Base for communication channels. It keeps the device map, the active device and an outbound
 * message queue, and turns handler traffic into listener events. Subclasses assign the protected
 * handler and forward its bytes to fireChannelDataReceivedEvent, which decodes messages, registers
 * devices from echoes and starts the polling task. A 200 ms timer sends at most one queued message
 * per tick, encoded for the target device's SoftVer, and marks devices silent for over 25 seconds
 * as disconnected. fireChannelEvent updates Status, starts or stops tasks in
 * SystemContext.TaskCenter, clears state on close and notifies every listener.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using BrariZa.Dev;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Ptcl.Codec;
using BrariZa.Tsk;
using BrariZa.Data;
using BrariZa.Commun.Handler;
using BrariZa.JsonModel;

namespace BrariZa.Commun.Channel
{
	//the base communication channel class
	public class AbstractCommunChannel : CommunChannel
	{

		private readonly Timer timer;

        public string Id { get; set; }
        public Dictionary<string, Device> Devices { get; set; }
		public ChannelStatus Status { get; set; }
        public ChannelData ChannelData { get { return channelData; } }
		public CommunHandler CommunHandler { get { return handler; } }
        private Device _active = null;
        private ChannelData channelData = new ChannelData();

		public AbstractCommunChannel(string id)
		{
			this.Id = id;
			this.Status = ChannelStatus.CLOSED;
			this.Devices = new Dictionary<string, Device>();
			//start the timer, we will send a queued message packet every 200millis
			timer = new Timer();
			timer.Enabled = true;
			timer.AutoReset = true;
			timer.Interval = 200;
			timer.Start();
			timer.Elapsed += Timer_Elapsed;
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// handler stays null until the subclass constructor sets it, so sending waits for
			// that; the silence check below runs regardless.
			if (handler != null)
			{
				//从消息队列发一条消息
				EvbebexMsg msg = null;
				// The queue is shared with SendMsg on other threads. It is dequeued under lckObj,
				// and encoding and sending happen outside the lock.
				lock (lckObj)
				{
					if (msgs.Count > 0)
					{
						msg = msgs.Dequeue();
					}
				}

				if (msg != null)
				{
					// When the message has no Identifier or targets an unknown device, it is
					// encoded for SoftVer 200.
					int softVer = 200;
					if (msg.Identifier != null && Devices.ContainsKey(msg.Identifier))
					{
						softVer = Devices[msg.Identifier].SoftVer;
					}
					byte[] bytes = msg.ToBytes(softVer);
					if (bytes != null)
					{
						send_cnt++;
						handler.Send(msg.Identifier, bytes);

						// A sent message with Type1 0 and Type2 1 or 5 marks its target
						// disconnected at once. In Single app mode the target is the active device
						// of SystemContext.ActiveChannel; otherwise it is the device keyed by the
						// message's Identifier.
						if (msg.Type1 == 0 && (msg.Type2 == 1 || msg.Type2 == 5))
						{
	                        if(SystemConfig.Ins().AppMode == AppModeEnum.Single)
							{
	                            Device activeDevice = SystemContext.ActiveChannel.ActiveDevice;
	                            if (activeDevice != null)
	                            {
	                                activeDevice.Connected = false;
	                                fireChannelEvent(ChannelStatus.DEV_DIS_CON, activeDevice);
	                            }
	                        } else
							{
	                            if (msg.Identifier != null && Devices.ContainsKey(msg.Identifier))
	                            {
	                                Device dev = Devices[msg.Identifier];
	                                if (dev != null)
	                                {
	                                    dev.Connected = false;
	                                    fireChannelEvent(ChannelStatus.DEV_DIS_CON, dev);
	                                }
	                            }
	                        }
							
						}
					}
				}
			}

			// DEV_DIS_CON repeats on every tick for as long as the device stays silent. The devices
			// are copied under the map's lock, as the receive thread adds new ones under it.
			List<Device> devices;
			lock (Devices)
			{
				devices = new List<Device>(Devices.Values);
			}
			foreach (Device dev in devices)
			{
				// Ticks divided by 10000 gives milliseconds, the same unit stored in ActiveTime on
				// receive. For example, ActiveTime 1,000,000 and now 1,026,000 differ by 26,000,
				// which is over 25,000, so the device is marked disconnected.
				long currentTime = DateTime.Now.Ticks / 10000;
				if (currentTime - dev.ActiveTime > 25 * 1000)
				{
					dev.Connected = false;
					this.fireChannelEvent(ChannelStatus.DEV_DIS_CON, dev);
				}
			}
		}

        /// <summary>
        /// Every assignment fires DEV_ACTIVE_CHANGED, including assigning null or the same device
        /// again.
        /// </summary>
        public Device ActiveDevice
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
				fireChannelEvent(ChannelStatus.DEV_ACTIVE_CHANGED, _active);
			}
		}

		protected CommunHandler handler = null;

		// /添加channel的监听器
		public void AddChannelListener(ChannelListener listener)
		{
			listeners.Add(listener);
		}

		protected List<ChannelListener> listeners = new List<ChannelListener>();

		// 关闭当前的channel
		public void Close()
		{
			// Open and Close delegate to handler, so both require the subclass to have set it.
			handler.Disconnect();
		}

		public void Open()
		{
			handler.Connect();
		}

		protected EvbebexMsgReceiver ptclRecv = new EvbebexMsgReceiver();
        private Queue<EvbebexMsg> msgs = new Queue<EvbebexMsg>();
        private object lckObj = new object();
		private int send_cnt = 0;
		private int recv_cnt = 0;

        public void SendMsg(EvbebexMsg msg, int priority)
		{
			int softVer = 200;
			if (msg.Identifier != null && Devices.ContainsKey(msg.Identifier))
			{
				softVer = Devices[msg.Identifier].SoftVer;
			}

			lock (lckObj)
			{
				// A nonzero priority, or a queue of more than 16, drops every pending message
				// first, so the new one is sent next.
				if (priority != 0 || msgs.Count > 16)
				{
					msgs.Clear();
				}
				// Duplicates are checked only when more than 3 messages are queued, by comparing
				// encoded bytes as hex. A byte-equal pending message means the new one is dropped.
				// With exactly 3 queued, a duplicate is still enqueued.
				if (msgs.Count > 3)
				{
					foreach (EvbebexMsg queued in msgs)
					{
						int queuedSoftVer = 200;
						if (queued.Identifier != null && Devices.ContainsKey(queued.Identifier))
						{
							queuedSoftVer = Devices[queued.Identifier].SoftVer;
						}
						var queuedHex = BitConverter.ToString(queued.ToBytes(queuedSoftVer), 0).ToUpper();
						var msgHex = BitConverter.ToString(msg.ToBytes(softVer), 0).ToUpper();
						if (queuedHex == msgHex)
						{
							return;
						}
					}
				}
				msgs.Enqueue(msg);
			}
		}

		//fire channel event
		protected void fireChannelEvent(ChannelStatus sts, Device dev)
		{
			// On OPEND, the channel's device_checker task is restarted if TaskCenter already holds
			// it. Otherwise a FindDeviceTask is built around an encoded setting message, started
			// and registered under that name, so a reopen reuses it.
			if (sts == ChannelStatus.OPEND)
			{
				this.Status = ChannelStatus.OPEND;
				String taskName = "device_checker_" + Id;
				Task task = SystemContext.TaskCenter.GetTask(taskName);
				if (task != null)
				{
					task.Restart();
				}
				else
				{
					byte[] bytes = { 100, 0, 50 };
					Payload setting = new BytesPayload(bytes);
					EvbebexMsg msg = EvbebexMsg.Encode(0, 10, 13, setting);
					task = new FindDeviceTask(this, taskName, 200, msg, 16);
					task.Start();
					SystemContext.TaskCenter.AddTask(task);
				}
			}
			else if (sts == ChannelStatus.CLOSED)
			{
				// On close, each device is marked disconnected and fires DEV_DIS_CON, which can
				// clear ActiveDevice. Then the map is emptied, the channel's tasks are stopped by
				// Id and the send queue is cleared. Listeners get all those DEV_DIS_CON events
				// before CLOSED.
				this.Status = ChannelStatus.CLOSED;
				foreach (String s in Devices.Keys)
				{
					Device device = Devices[s];
					device.Connected = false;
					fireChannelEvent(ChannelStatus.DEV_DIS_CON, device);
				}
				lock (Devices)
				{
					Devices.Clear();
				}
				SystemContext.TaskCenter.StopTasks(Id);
				lock (lckObj)
				{
					msgs.Clear();
				}
			}
			else if (sts == ChannelStatus.DEV_DIS_CON)
			{
				if (dev != null)
				{
					// Devices are matched by Identifier rather than by reference, so a re-created
					// Device object for the same id still clears the active one.
					if (ActiveDevice != null && dev.Identifier == ActiveDevice.Identifier)
					{
						ActiveDevice = null;
					}
				}
			}
			// Listeners are notified for every status, after the state changes above have been
			// made.
			foreach (ChannelListener listener in listeners)
			{
				listener.ChannelChanged(sts, Id, dev);
			}
		}

		/// <summary>
		/// One data chunk may yield several messages or none. Any message from a known device
		/// refreshes ActiveTime and Connected, an echo also its SN. Only an echo from an unknown
		/// device creates it and raises DEV_CON_OK.
		/// </summary>
		protected void fireChannelDataReceivedEvent(byte[] data)
		{
			List<EvbebexMsg> evbebexMsgs = this.ptclRecv.Receive(data);
			foreach (EvbebexMsg msg in evbebexMsgs)
			{
				if (msg != null)
				{
					recv_cnt++;
					if (msg.Payload is EchoData)
					{
						Device device = null;
						EchoData echoData = (EchoData)msg.Payload;
						if (Devices.ContainsKey(msg.Identifier))
						{
							device = Devices[msg.Identifier];
							device.ActiveTime = DateTime.Now.Ticks / 10000;
							device.Connected = true;
							device.SN = echoData.Sn;
							if (ActiveDevice == null)
							{
								ActiveDevice = device;
							}
						}
						else
						{
							device = Device.FromEcho(echoData, msg.Identifier, Id);
							lock (Devices)
							{
								Devices[msg.Identifier] = device;
							}
							// A new device becomes active if none is active, or if the active
							// device has DevType 1 and the new one does not, so other types take
							// precedence over type 1.
							if (ActiveDevice == null || (ActiveDevice.DevType == 1 && device.DevType != 1))
							{
								ActiveDevice = device;
							}
							//开启查询任务
							if (echoData.DevType != 1)
							{
								String optTaskName = "opt_loop_task_" + Id;
								Task tsk = SystemContext.TaskCenter.GetTask(optTaskName);
								if (tsk == null)
								{
									var queue = new List<EvbebexMsg>();
									EvbebexMsg setting;

									setting = EvbebexMsg.Encode(3, 0x03, 13, null);
									queue.Add(setting);

									setting = EvbebexMsg.Encode(3, 0x04, 13, null);
									queue.Add(setting);

									short[] codes = { 25, 27, 41, 85, 0x7c, 0x7e };
									SettingCodes setCodes = new SettingCodes();
									setCodes.AddCodes(codes);
									// Firmware above SoftVer 200 gets the setting-codes request
									// with Type1 0; older firmware gets Type1 3.
									if (echoData != null && echoData.SoftVer > 200)
									{
                                        setting = EvbebexMsg.Encode(0, 0xa1, 13, setCodes);
                                    } else
									{
										setting = EvbebexMsg.Encode(3, 0xa1, 13, setCodes);
                                    }

									queue.Add(setting);

									tsk = new OptimizedLoopTask(this, optTaskName, 200, queue);
									tsk.Start();
									SystemContext.TaskCenter.AddTask(tsk);
								}
								else
								{
									tsk.Restart();
								}
							}
							this.fireChannelEvent(ChannelStatus.DEV_CON_OK, device);
						}
					}
					else
					{
						// A non-echo message from an unknown device is still passed to listeners,
						// but it does not create a device entry.
						if (Devices.ContainsKey(msg.Identifier))
						{
							Devices[msg.Identifier].ActiveTime = DateTime.Now.Ticks / 10000;
							Devices[msg.Identifier].Connected = true;
						}
					}
					lock (listeners)
					{
						foreach (ChannelListener listener in listeners)
						{
							listener.MessageReceived(Id, msg);
						}
					}
				}
			}
		}

        /// <summary>
        /// Drops every pending outbound message without touching devices or status.
        /// </summary>
        public void Clear()
        {
			lock (lckObj)
			{
				this.msgs.Clear();
			}
        }
    }
}
