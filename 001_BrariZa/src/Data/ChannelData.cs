using System;
using System.Collections.Generic;
using BrariZa.Ptcl;

namespace BrariZa.Data
{
	/// <summary>
	/// Per-channel pack readings keyed by message Identifier.
	/// </summary>
	public class ChannelData
	{
		public ChannelData()
		{

		}

		public String ChannelId { get; set; }

		Dictionary<String, BatteryData> bdd = new Dictionary<string, BatteryData>();

		int complete = 0;

		public Dictionary<String, BatteryData> GetAll()
		{
			// Returns the live dictionary. Stores mutate these entries, e.g. by filling BmsId.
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
		

		/// <summary>
		/// Each message fills only the fields of its payload type; all other fields keep earlier
		/// values.
		/// </summary>
		public void AddMsg(EvbebexMsg msg)
		{
			BatteryData BD = null;
			if (!bdd.ContainsKey(msg.Identifier))
			{
				BD = new BatteryData();
				bdd.Add(msg.Identifier, BD);
			}

			BD = bdd[msg.Identifier];

			if (msg.Payload is EchoData)
			{
				EchoData dt = (EchoData)msg.Payload;
				BD.BmsId = dt.DeviceId;
			}

			if (msg.Payload is BmsData)
			{
				BmsData dt = (BmsData)msg.Payload;
				BD.PackVolt = dt.Volt;
				BD.Current = dt.Electric;
				BD.Soc = dt.Soc;
				BD.LoopCnt = dt.LoopCount;
				BD.BalanceSts = dt.BalanceRaw;
				BD.ProtectSts = dt.ProtectStatus.Raw;
				BD.ProtectCnt = dt.ProtectCount;
				BD.RestartCnt = dt.RestartCount;
				BD.MosInput = dt.ChgMos ? 1 : 0;
				BD.MosOutput = dt.DsgMos ? 1 : 0;

				if(dt.TempStatus != null) {
					TempStatus tst = dt.TempStatus;
					if (dt.NtcCount > 0)
					{
						String temp = "";
						// NtcCount decides how many TempValues are read, each formatted with two
						// decimals.
						for (int i = 0; i < dt.NtcCount; i++)
						{
							float value = tst.TempValues[i];
							temp += value.ToString("f2");
							if (i != dt.NtcCount - 1)
							{
								temp += ",";
							}
						}
						BD.Temp = temp;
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
				BD.Volts = volts;
			}

			if(msg.Payload is Settings)
			{

				Settings set = (Settings)msg.Payload;
				Setting dsgCap = set.Get(25);
				if(dsgCap != null)
				{
                    // Settings 25 and 27 are parsed as integers; int.Parse throws on a non-integer
                    // value.
                    int val = int.Parse(dsgCap.Value);
                    BD.DsgCap = val;
				}
				Setting chgCap = set.Get(27);
				if(chgCap != null)
				{
                    int val = int.Parse(chgCap.Value);
                    BD.ChgCap = val;
				}
			}

			// Refreshed for every message, including payload types that changed nothing.
			BD.DataTime = DateTime.Now.ToString("yyyyMMddHHmmss");
		}
	}
}
