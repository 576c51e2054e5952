/*
 * Holds the latest readings of one battery pack as a flat record. The JSON property names set the
 * keys used when it is serialised, and GetHeader and ToString produce a matching CSV header and
 * row, with one column per temperature and per cell voltage.
 */
using System;
using BrariZa.Ptcl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using BrariZa.Util;
using BrariZa.System;

namespace BrariZa.Data
{
	public class BatteryData
	{
		public BatteryData()
		{

		}

		[JsonProperty(PropertyName = "bmsId")]
		public String BmsId { get; set; }

		[JsonProperty(PropertyName = "packVolt")]
		public int PackVolt { get; set; }

		[JsonProperty(PropertyName = "current")]
		public int Current { get; set; }

		[JsonProperty(PropertyName = "soc")]
		public int Soc { get; set; }

		[JsonProperty(PropertyName = "temp")]
		public String Temp { get; set; }

		[JsonProperty(PropertyName = "loopCnt")]
		public int LoopCnt { get; set; }

		[JsonProperty(PropertyName = "volts")]
		public String Volts { get; set; }

		[JsonProperty(PropertyName = "dsgCap")]
		public int DsgCap { get; set; }

		[JsonProperty(PropertyName = "chgCap")]
		public int ChgCap { get; set; }

		[JsonProperty(PropertyName = "balanceSts")]
		public int BalanceSts { get; set; }

		[JsonProperty(PropertyName = "protectSts")]
		public Int16 ProtectSts { get; set; }

		[JsonProperty(PropertyName = "mosInput")]
		public int MosInput { get; set; }

		[JsonProperty(PropertyName = "mosOutput")]
		public int MosOutput { get; set; }

		[JsonProperty(PropertyName = "protectCnt")]
		public int ProtectCnt { get; set; }

		[JsonProperty(PropertyName = "restartCnt")]
		public int RestartCnt { get; set; }

		[JsonProperty(PropertyName = "dataTime")]
		public String DataTime {get; set;}

		/// <summary>
		/// A record counts as complete once it has a pack id, a positive pack voltage and a
		/// cell-voltage list.
		/// </summary>
		public Boolean IsCompleted()
		{
			if(BmsId != null && PackVolt > 0 && Volts != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null until both Temp and Volts are known, because the number of columns comes
		/// from those comma lists. For example, Temp "25.00,26.00" and Volts "3300,3301,3302" end
		/// the header with Temp1,Temp2,V1,V2,V3.
		/// </summary>
		public String GetHeader()
		{
			if(Temp == null || Volts == null)
			{
				return null;
			}

			String header = "DataTime,DevId,Volt(V),Current(A),SOC(%),DsgCap(Ah),ChgCap(Ah),Loop,BalanceSTS,ProtectSTS,Chg_MOS,Dsg_MOS,";
			String[] temp = Temp.Split(new char[] { ',' });
			for (int i = 0; i< temp.Length; i++)
			{
				header += "Temp" + (i + 1);
				header += ",";
			}

			String[] volts = Volts.Split(new char[] { ',' });
			for (int i = 0; i < volts.Length; i++)
			{
				header += "V" + (i + 1);
				if (i != volts.Length - 1) {
					header += ",";
				}
			}
			return header;
		}

		/// <summary>
		/// Columns follow GetHeader's order. Raw integers are scaled: PackVolt 5230 gives 52.30,
		/// Current -1500 gives -1.5, Soc 8500 gives 85 and DsgCap 20000 gives 20.000. Temp and
		/// Volts are copied as stored.
		/// </summary>
		public override string ToString()
		{
			global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();

			sb.Append(DataTime + ",");
			sb.Append(BmsId + ",");
			sb.Append((PackVolt / 100f).ToString("f2") + ",");
			sb.Append((Current / 1000f).ToString() + ",");
			float soc = Soc / 100f;
			sb.Append(soc.ToString() + ",");
			sb.Append((DsgCap / 1000f).ToString("f3") + ",");
			sb.Append((ChgCap / 1000f).ToString("f3") + ",");
			sb.Append(LoopCnt.ToString() + ",");
			sb.Append(BalanceSts.ToString() + ",");
			sb.Append(ProtectSts.ToString() + ",");

			sb.Append(MosInput.ToString() + ",");
			sb.Append(MosOutput.ToString() + ",");

			sb.Append(Temp + ",");
			sb.Append(Volts);

			return sb.ToString();
		}
	}
}
