/*
 * Checks a device's serial number against the gateway's license service and reports the result
 * through VerifyResult.
 */
using System;
using System.Collections.Generic;
using JumpKick.HttpLib;
using Newtonsoft.Json;
using NLog;
using BrariZa.System;

namespace BrariZa.Handler
{
	public class SnVerifyHandler
	{

		public delegate void SnVerifyEventHandler(Object sender, HandlerEventArgs e);

		public event SnVerifyEventHandler VerifyResult;

		protected Logger logger = LogManager.GetCurrentClassLogger();

		public void Verify(String deviceId, String mcuId,String sn)
		{
			String url = SystemConfig.Ins().GwUrl + "/license/verify/" + deviceId +"/" + mcuId +"/" + sn;
			// Status "OK" gives Status 1 and "404" gives a null argument; any other status,
			// including a missing one, gives Status 0 with the server's message. VerifyResult
			// needs a subscriber, and a failed request is only logged, so no event is raised.
			Http.Get(url).OnSuccess((result) => {
				HandlerEventArgs args = new HandlerEventArgs();
				Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(result);
				if (json != null)
				{
					String status = json.Value<String>("status");
					if (status == "OK")
					{
						args.Status = 1;
					}
					else if (status == "404")
					{
						args = null;
					}
					else
					{
						args.Status = 0;
						args.Message = json.Value<String>("message");
					}

					if (args != null)
					{
						Dictionary<String, Object> attr = new Dictionary<String, Object>();
						attr.Add("deviceId", deviceId);
						args.Attributes = attr;
					}
					VerifyResult(this, args);
				}
			}).OnFail(webexception =>
			{
				logger.Error("[ERROR] " + webexception.Message);
			}).Go();
		}
	}
}
