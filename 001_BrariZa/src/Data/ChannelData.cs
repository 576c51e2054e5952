/*
 * Merges the messages from one channel into one BatteryData per message identifier. Each payload
 * kind fills its own fields, so a record fills up over several messages, and every message with a
 * payload restamps the record's time. Stores read the records through GetAll after each merge.
 */
using System;
using System.Collections.Generic;
using BrariZa.Ptcl;

namespace BrariZa.Data
{
	public class ChannelData
	{
		public ChannelData()
		{

		}

		public String ChannelId { get; set; }

		Dictionary<String, BatteryData> bdd = new Dictionary<string, BatteryData>();

		int complete = 0;

		/// <summary>
		/// Returns the live dictionary, not a copy, and the data stores write BmsId into these
		/// records.
		/// </summary>
		public Dictionary<String, BatteryData> GetAll()
		{
			return bdd;
		}

		public BatteryData GetByIdentifier(String id)
		{
			if (bdd.ContainsKey(id))
			{
				return bdd[id];
			}
			return null;
		}
		

		public void AddMsg(EvbebexMsg msg)
		{
			BatteryData battery = null;
			// The first message from an identifier creates its record. The key is the message
			// identifier, not the BMS id carried by an echo.
			if (!bdd.ContainsKey(msg.Identifier))
			{
				battery = new BatteryData();
				bdd.Add(msg.Identifier, battery);
			}

			battery = bdd[msg.Identifier];

			if (msg.Payload is EchoData)
			{
				EchoData dt = (EchoData)msg.Payload;
				battery.BmsId = dt.DeviceId;
			}

			if (msg.Payload is BmsData)
			{
				BmsData dt = (BmsData)msg.Payload;
				battery.PackVolt = dt.Volt;
				battery.Current = dt.Electric;
				battery.Soc = dt.Soc;
				battery.LoopCnt = dt.LoopCount;
				battery.BalanceSts = dt.BalanceRaw;
				battery.ProtectSts = dt.ProtectStatus.Raw;
				battery.ProtectCnt = dt.ProtectCount;
				battery.RestartCnt = dt.RestartCount;
				battery.MosInput = dt.ChgMos ? 1 : 0;
				battery.MosOutput = dt.DsgMos ? 1 : 0;

				// Temp is replaced only when the status carries temperatures. For example,
				// NtcCount 2 with values 25.5 and 26 gives "25.50,26.00"; otherwise the previous
				// string, or null, stays.
				if(dt.TempStatus != null) {
					TempStatus tst = dt.TempStatus;
					if (dt.NtcCount > 0)
					{
						String temp = "";
						for (int i = 0; i < dt.NtcCount; i++)
						{
							float value = tst.TempValues[i];
							temp += value.ToString("f2");
							if (i != dt.NtcCount - 1)
							{
								temp += ",";
							}
						}
						battery.Temp = temp;
					}
				}
			}

			if(msg.Payload is BmsVoltsData)
			{
				BmsVoltsData vdt = (BmsVoltsData)msg.Payload;

				String volts = "";
				for(int i=0;i< vdt.Volt.Count; i++)
				{
					volts += vdt.Volt[i];
					if (i != vdt.Volt.Count - 1)
					{
						volts += ",";
					}
				}
				battery.Volts = volts;
			}

			if(msg.Payload is Settings)
			{

				Settings set = (Settings)msg.Payload;
				// Setting numbers 25 and 27 feed DsgCap and ChgCap; int.Parse throws on a value
				// that is not an integer.
				Setting dsgCap = set.Get(25);
				if(dsgCap != null)
				{
                    battery.DsgCap = int.Parse(dsgCap.Value);
				}
				Setting chgCap = set.Get(27);
				if(chgCap != null)
				{
                    battery.ChgCap = int.Parse(chgCap.Value);
				}
			}

			battery.DataTime = DateTime.Now.ToString("yyyyMMddHHmmss");
		}
	}
}
