/*
 * Fetches device software records from a signed URL and downloads a software file to disk,
 * reporting every outcome only through the ApiResult event. Each call builds one ApiEventArgs,
 * chains an HttpLib request with success and failure callbacks, and starts it with Go. Success
 * gives Status 1 and a typed Result. Failure gives Status 0 and a Message. The two loading calls
 * use Tag "0" and the download uses Tag "1", so one subscriber can tell them apart. The signed
 * query uses the current user's Sign from SystemConfig, so UserInfo must be set before a load.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using BrariZa.System;
using BrariZa.Util;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrariZa.Model;
using JumpKick.HttpLib;

namespace BrariZa.Api
{
    public class DeviceSoftApi
    {
        /// <summary>
        /// ApiResult is raised with no null check, so a handler must be attached before any call;
        /// otherwise raising it throws NullReferenceException.
        /// </summary>
        public event ApiEventHandler ApiResult;
        public delegate void ApiEventHandler(object sender, ApiEventArgs e);

        public void LoadDeviceSoft(String apiUrl, int devType)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The parameter map is empty, so the query string holds only what SignUtil.BuildGet
            // derives from the user's Sign.
            string signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            // The signed query is appended after "?", so apiUrl must not already carry a query
            // string.
            String url = apiUrl + "?" + signParam;

            ApiEventArgs args = new ApiEventArgs();
            try
            {
                 JumpKick.HttpLib.Http.Get(url)
                   .OnSuccess(result =>
                  {
                      // Deserializing without a target type yields a JToken. Only a JArray body
                      // raises the event; a JSON object or a null result ends the callback without
                      // notifying anyone.
                      object obj = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                      if (obj != null)
                      {
                          if (obj is Newtonsoft.Json.Linq.JArray)
                          {
                              JArray list = obj as Newtonsoft.Json.Linq.JArray;

                              // Each array element is mapped to a DeviceSoft by Json.NET's
                              // property matching.
                              List<DeviceSoft> softs = list.ToObject<List<DeviceSoft>>();

                              args.Status = 1;
                              args.Result = softs;
                              args.Tag = "0";
                              this.ApiResult(this, args);
                          }
                      }
                  })
                   .OnFail(webexception =>
                   {
                       //error handling here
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

        // download big file
        public void DownloadSoft(string softUrl, string targetFile)
        {
            // The URL is used as given, without signing. Progress goes only to the console;
            // completion raises Status 1 with the target path as Result, a failure Status 0.
            ApiEventArgs args = new ApiEventArgs();
            Http.Get(softUrl)
                .DownloadTo(targetFile,
                (long bytesCopied, long? totalBytes) => {
                    // if totalBytes doesn't get filled, it means the server isn't sending content-size header
                    Console.WriteLine("Download...[" + bytesCopied +"/"+ totalBytes +"]");
                },
                 e => {
                     // process response headers e
                     args.Status = 1;
                     args.Result = targetFile;
                     args.Tag = "1";
                     this.ApiResult(this, args);
                 })
                .OnFail(webexception =>
                {
                    args.Message = webexception.Message;
                    args.Status = 0;
                    args.Tag = "1";
                    this.ApiResult(this, args);
                })
            .Go();
        }


        public void LoadLatestDeviceSoft(String apiUrl, int devType)
        {

            Dictionary<string, string> param = new Dictionary<string, string>();
            string signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            String url = apiUrl + "?" + signParam;

            ApiEventArgs args = new ApiEventArgs();

            try
            {

                JumpKick.HttpLib.Http.Get(url)
                    .OnSuccess(result => {
                        // The body must be a JSON object of the form {status, message,
                        // attributes:{soft:{...}}}; JObject.Parse throws on any other text.
                        JObject resultObj = JObject.Parse(result);
                        if (resultObj != null)
                        {
                            // Any status other than "OK" is reported as Status 0, with the
                            // server's message text.
                            if ((string)resultObj["status"] == "OK")
                            {
                                JObject attributes = resultObj.Value<JObject>("attributes");
                                JObject softObj = attributes.Value<JObject>("soft");
                                DeviceSoft soft = softObj.ToObject<DeviceSoft>();

                                args.Status = 1;
                                args.Result = soft;
                                args.Tag = "0";
                                ApiResult(this, args);
                            }
                            else
                            {
                                args.Status = 0;
                                args.Tag = "0";
                                args.Message = (string)resultObj["message"];
                                ApiResult(this, args);
                            }
                        }
                    })
                    .OnFail(webexception => {
                        //error handling here
                        args.Message = webexception.Message;
                        args.Status = 0;
                        args.Tag = "0";
                        this.ApiResult(this, args);
                    })
                    .Go();
            } catch (WebException webexception)
            {
                args.Message = webexception.Message;
                args.Status = 0;
                args.Tag = "0";
                this.ApiResult(this, args);
            }
            
        }

        

    }
}
