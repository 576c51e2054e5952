/*
 * Keeps per-channel battery data built from incoming messages and hands it to pluggable stores.
 * DataCenter.AddData merges each message into its channel's ChannelData, then passes the whole
 * channel to every store. FileDataStore turns each pack's records into CSV lines, buffers them,
 * appends them to text files and raises OnStoreChanged for each row. HttpDataStore works only
 * while the system is online and posts complete records to a URL, at most about once every five
 * seconds per pack.
 */
using System;
using BrariZa.Ptcl;
using System.IO;
using System.Collections.Generic;

namespace BrariZa.Data
{
	/// <summary>
	/// Carries the running row count of one pack's file; FileDataStore leaves StoreType at its
	/// default.
	/// </summary>
	public class StoreChangedEvent : EventArgs
	{
		public DataStoreType StoreType = 0;

		public long TotalCount = 0;
	}

	public class HttpDataStore : DataStore
	{
		private String httpUrl = null;

		/// <summary>
		/// Per BMS id, the time in milliseconds of the last post.
		/// </summary>
		private Dictionary<string,long> caches = new Dictionary<string, long>();

		public HttpDataStore(String url)
		{
			httpUrl = url;
		}

		public void Store(ChannelData data)
		{
			// Nothing is sent or throttled while offline.
			if (!System.SystemContext.Online) {
				return;
			}
			if (data != null)
			{
				Dictionary<String, BatteryData> batteries = data.GetAll();
				foreach (String key in batteries.Keys)
				{
					BatteryData battery = batteries[key];
					if(battery.BmsId == null)
					{
						battery.BmsId = key;
					}
                  
                    if (battery.IsCompleted())
					{
						// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. The
						// first complete record only starts the clock: seen at 0 ms, it is not
						// sent, while a record at 5200 ms is posted and moves the clock to 5200.
						long now = DateTime.Now.Ticks / 10000;

						if(battery.BmsId != null && !caches.ContainsKey(battery.BmsId))
						{
							caches.Add(battery.BmsId, now);
						}

                        if (now - caches[battery.BmsId] > 5000)
						{
							caches[battery.BmsId] = now;
							try
							{
								// Every JSON property of the record becomes a string parameter,
								// signed with the user's sign value into the query string. The
								// same record is also sent as the JSON body.
								Dictionary<String, String> reqParam = new Dictionary<string, string>();
								Newtonsoft.Json.Linq.JObject res = Newtonsoft.Json.Linq.JObject.FromObject(battery);
								if (res != null)
								{
									foreach (KeyValuePair<String, Newtonsoft.Json.Linq.JToken> tk in res)
									{
										reqParam[tk.Key] = tk.Value.ToString();
									}
								}

								String arg = Util.SignUtil.BuildPostJson(reqParam, System.SystemConfig.Ins().UserInfo.Sign);

								String url = httpUrl + "?" + arg;
								String json = Newtonsoft.Json.JsonConvert.SerializeObject(battery);

								JumpKick.HttpLib.Http.Post(url)
									.Body("application/json", json)
									.OnSuccess((result) => {

										Newtonsoft.Json.Linq.JObject response = Newtonsoft.Json.Linq.JObject.Parse(result);
										if(response != null)
										{

											Model.ResponseResult respResult = response.ToObject<Model.ResponseResult>();
											if(respResult.Status == "OK")
											{
											}
											else
											{
											}
										}
									})
									.OnFail((webexception) =>
									{

									})
								.Go();

							}catch(global::System.Net.WebException)
							{

							}

						}
					}
				}

			}
		}

		DataStoreType DataStore.GetType()
		{
			return DataStoreType.HTTP;
		}

		public void Flush()
		{
		}

	}

	/// <summary>
	/// Per-pack file state: the buffered lines, target file, rows written to it, calls since the
	/// last row, whether a header is buffered, and the total row count.
	/// </summary>
	class CacheInfo
	{
		public CacheInfo()
		{
			Cache = new List<String>();
		}

		public int LastNum { get ;set; } 

		public List<String> Cache { get; set; }

		public String StoreFile { get; set; }

		public int WaitCnt { get; set; }

		public Boolean HasHeader { get; set; }

		public long TotalCount { get; set; }
	}

	public class FileDataStore:DataStore
	{
		private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public delegate void StoreChangedHandler(Object sender, StoreChangedEvent e);

		public event StoreChangedHandler OnStoreChanged;

		private String filePath = null;

		private Object lockObj = new Object();

		/***
         * key为设备的id号
         */
		private Dictionary<String, CacheInfo> caches = new Dictionary<string, CacheInfo>();

		/// <summary>
		/// A null or empty path falls back to the configured data path.
		/// </summary>
		public FileDataStore(String filePath)
		{
			this.filePath = filePath;
			if(this.filePath == null || this.filePath == "")
			{
				this.filePath = System.SystemConfig.Ins().DataPath;
			}
		}

		public void Store(ChannelData data)
		{
            if (data != null)
			{
				Dictionary<String, BatteryData> batteries = data.GetAll();
				foreach (String key in batteries.Keys)
				{
					BatteryData battery = batteries[key];
					if(battery.BmsId == null)
					{
						battery.BmsId = key;
					}

					// A pack seen for the first time gets a file named after its id and the
					// current time.
					CacheInfo info = new CacheInfo();
					if (caches.ContainsKey(battery.BmsId))
					{
						info = caches[battery.BmsId];
					}
					else
					{
                        String ts = "EVBEBEX_BMS_" + battery.BmsId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        info.StoreFile = filePath + "//" + ts + ".txt";
                        info.LastNum = 0;
                        caches.Add(battery.BmsId, info);
					}

					// A row is written only on every third call for a pack, and only once a header
					// could be built. Calls made before the header exists still count, so the
					// first row can come at once.
					info.WaitCnt++;
					if (!info.HasHeader)
					{
						String header = battery.GetHeader();
						if (header != null)
						{
							info.Cache.Add(header);
							info.HasHeader = true;
						}
					}

					if(info.WaitCnt >= 3 && info.HasHeader)
					{
						info.Cache.Add(battery.ToString());

						info.LastNum++;
						info.TotalCount++;
                        StoreChangedEvent evt = new StoreChangedEvent();
                        evt.TotalCount = info.TotalCount;
                        OnStoreChanged?.Invoke(this, evt);

                        // Lines are appended to the file in batches of ten, with the header
                        // counting as one line.
                        if (info.Cache.Count >= 10)
                        {
							SaveCache(info.StoreFile, info.Cache);
							info.Cache.Clear();
                        }
						// After 5000 rows, the buffer is saved and later rows go to a new file,
						// which starts with a new header.
						if (info.LastNum != 0 && info.LastNum % 5000 == 0)
						{
                            String ts = "EVBEBEX_BMS_" + battery.BmsId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
							SaveCache(info.StoreFile, info.Cache);
							info.StoreFile = filePath + "//" + ts + ".txt";
							info.Cache.Clear();
							info.HasHeader = false;
							info.LastNum = 0;
						}

						info.WaitCnt = 0;
					}
				}
			}
		}

		DataStoreType DataStore.GetType()
		{
			return DataStoreType.FIlE;
		}

		/// <summary>
		/// Appends under a lock so concurrent writes to a file do not interleave; errors are
		/// logged, not thrown.
		/// </summary>
		private void SaveCache(String storeFile, List<String> cache)
		{
			lock(lockObj)
			{
				try
				{
					using (FileStream fs = new FileStream(storeFile,FileMode.Append,FileAccess.Write))
					{
						fs.Position = fs.Length;
						StreamWriter sw = new StreamWriter(fs);
						foreach (String c in cache)
						{
							sw.WriteLine(c);
						}
						sw.Flush();
					}
				} catch(Exception e)
				{
					logger.Error("Save Cache Error:{"+e.ToString()+"}");
				}
			}
		}

		public void Flush()
		{
			// Writes the buffered lines and forgets all per-pack state; the next Store for each
			// pack opens a new file.
			foreach (CacheInfo info in caches.Values)
			{
				if (info.Cache.Count > 0)
				{
					SaveCache(info.StoreFile, info.Cache);
				}
			}
			caches.Clear();
		}

	}

	public class DataCenter
	{
		public DataCenter()
		{

		}

		private List<DataStore> dataStores = new List<DataStore>();

		Dictionary<String, EchoData> _echo = new Dictionary<string, EchoData>();
		Dictionary<String, BmsData> _bdd = new Dictionary<string, BmsData>();
        Dictionary<String, BmsVoltsData> _bidd = new Dictionary<string, BmsVoltsData>();

		Dictionary<String, ChannelData> chl_data = new Dictionary<String, ChannelData>();

		Boolean enableStore = true;

		/// <summary>
		/// Each message updates its channel's data, then, while storing is enabled, the whole channel
		/// is handed to every store in the order they were added.
		/// </summary>
		public void AddData(String channel, EvbebexMsg msg)
		{
			ChannelData chl = null;
			if(msg == null || msg.Payload == null) { 
				
				return; 
			}
			if(!chl_data.ContainsKey(channel))
			{
				chl_data[channel] = new ChannelData();
			}
            
            chl = chl_data[channel];
			chl.ChannelId = channel;
			chl.AddMsg(msg);

			if (!enableStore)
			{
				return;
			}
			foreach(DataStore store in dataStores)
			{
				store.Store(chl);
			}
		}

		public void AddStore(DataStore dataStore)
		{
			if(dataStore != null)
			{
				dataStores.Add(dataStore);
			}
		}

		/// <summary>
		/// Returns the live ChannelData, or null before the channel's first message with a payload.
		/// </summary>
		public ChannelData GetLatest(string channel)
		{
			if(chl_data.ContainsKey(channel))
			{
				return chl_data[channel];
			}
			return null;
		}

		public void EnableStore(Boolean enable) {
			this.enableStore = enable;
		}

		/// <summary>
		/// Returns the first store whose declared DataStoreType matches, or null.
		/// </summary>
		public DataStore GetStore(DataStoreType type)
		{
			foreach (DataStore store in dataStores)
			{
				if(store.GetType() == type)
				{
					return store;
				}
			}
			return null;
		}
	}
}
