/*
 * Requests the device license from a signed URL and reports it through ApiResult with Tag "0". The
 * success callback reads a {status, message, attributes:{lic}} envelope into a License. Any status
 * other than "OK" gives Status 0 with the server's message. Network failures, from OnFail or from
 * a WebException while starting, give Status 0 with the exception text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Util;
using BrariZa.Model;
using JumpKick.HttpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BrariZa.Api
{
    public class LicenseApi
    {
        public event ApiEventHandler ApiResult;
        public delegate void ApiEventHandler(object sender, ApiEventArgs e);

        public void GetDeviceLicense(String apiUrl) {

            Dictionary<string, string> param = new Dictionary<string, string>();

            string signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            String url = apiUrl + "?" + signParam;

            ApiEventArgs args = new ApiEventArgs();

            try
            {
                JumpKick.HttpLib.Http.Get(url)
                    .OnSuccess(result => {
                        // These defaults are set before parsing, so every branch that reaches the
                        // single raise below carries a defined Status and Tag.
                        args.Status = 0;
                        args.Tag = "0";
                        JObject resultObj = JObject.Parse(result);
                        if (resultObj != null)
                        {
                            if ((string)resultObj["status"] == "OK")
                            {
                                JObject attributes = resultObj.Value<JObject>("attributes");
                                JObject licObj = attributes.Value<JObject>("lic");
                                // The "dataTime" value is read as a DateTime on its own and
                                // written to lic after ToObject, so it overrides whatever ToObject
                                // put into DateTime.
                                DateTime dtt = licObj.Value<DateTime>("dataTime");
                                License lic = licObj.ToObject<License>();
                                lic.DateTime = dtt;
                                
                                args.Result = lic;
                                args.Status = 1;
                            }
                            else
                            {
                                args.Message = (string)resultObj["message"];
                                args.Status = 0;
                            }
                        }
                        else
                        {
                            args.Message = "License request failed! Result is NULL";
                        }

                        // There is one raise for the OK, non-OK and null-result branches, so each
                        // parsed response notifies once.
                        this.ApiResult(this, args);
                    })
                    .OnFail(webexception => {
                        //error handling here
                        Console.WriteLine(webexception.Message);
                        args.Message = webexception.Message;
                        args.Status = 0;
                        args.Tag = "0";
                        this.ApiResult(this, args);
                    })
                    .Go();
            }
            catch (WebException webexception)
            {
                args.Message = webexception.Message;
                args.Status = 0;
                args.Tag = "0";
                this.ApiResult(this, args);
            }
        }
    }
}
