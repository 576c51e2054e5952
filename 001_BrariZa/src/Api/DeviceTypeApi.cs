/*
 * Loads the device type list from a signed URL and raises ApiResult with Status 1 and a
 * List<DeviceType> as Result. It reports no failures: network errors only go to the console, and
 * parse errors are swallowed, so a subscriber hears only about success. Tag stays null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BrariZa.System;
using BrariZa.Util;
using BrariZa.Model;
using JumpKick.HttpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrariZa.Api
{
    public class DeviceTypeApi
    {
        public event ApiEventHandler ApiResult;
        public delegate void ApiEventHandler(object sender, ApiEventArgs e);

        public void LoadDevType(String apiUrl)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            
            String signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            String url = apiUrl + "?" + signParam;

            try
            {

                ApiEventArgs apiargs = new ApiEventArgs();

                JumpKick.HttpLib.Http.Get(url)
                    .OnSuccess(result => {

                        // The empty catch also swallows exceptions thrown by the subscriber's own
                        // handler, because ApiResult is raised inside this try.
                        try
                        {
                            object obj = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                            if (obj != null)
                            {
                                // A body that is not a JSON array raises nothing.
                                if (obj is Newtonsoft.Json.Linq.JArray)
                                {
                                    JArray list = obj as Newtonsoft.Json.Linq.JArray;

                                    List<DeviceType> devTypes = list.ToObject<List<DeviceType>>();

                                    apiargs.Status = 1;
                                    apiargs.Result = devTypes;

                                    this.ApiResult(this, apiargs);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        
                    })
                    .OnFail(webexception => {
                        //error handling here
                        Console.WriteLine(webexception.Message);
                    })
                    .Go();
            }
            catch (WebException webexception)
            {
                //error handling here
                Console.WriteLine(webexception.Message);
            }
        }
    }
}
