/*
 * Looks up organization data on the gateway at SystemConfig's GwUrl: the right and org tied to a
 * device, and the org of a user. Both calls sign an empty parameter map with the user's Sign, run
 * the request through HttpLib and report through ApiResult. The device lookup passes the whole
 * ResponseResult, with its "right" and "org" attributes swapped for typed OrgRight and Org
 * objects, under Tag "1". The user lookup passes an Org directly under Tag "0". Failures give
 * Status 0 and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrariZa.Util;
using JumpKick.HttpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using BrariZa.System;
using BrariZa.Model;

namespace BrariZa.Api
{
    public class OrgApi
    {
        public event ApiEventHandler ApiResult;
        public delegate void ApiEventHandler(object sender, ApiEventArgs e);

        // 根据设备ID获取机构关系
        public void GetOrgInfoOfDeviceByRight(String devId, int devType) {
            // The ids are joined into the path as given, with no escaping. For example, devId "A1"
            // and devType 2 give GwUrl + "/right/A1/2".
            String apiUrl = SystemConfig.Ins().GwUrl + "/right/" + devId + "/" + devType;

            Dictionary<string, string> param = new Dictionary<string, string>();

            String signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            String url = apiUrl + "?" + signParam;

            ApiEventArgs args = new ApiEventArgs();
            try
            {
                JumpKick.HttpLib.Http.Get(url)
                   .OnSuccess(result =>
                   {
                       JObject resultObj = JObject.Parse(result);
                       if (resultObj != null)
                       {
                           // The reply uses a status envelope, which is mapped to ResponseResult.
                           ResponseResult resp = resultObj.ToObject<ResponseResult>();

                           if (resp.Status == "OK")
                           {
                               // After ToObject the attribute values are loosely typed. Each one
                               // is turned back into a JObject so it can be converted to its model
                               // type and stored under the same key.
                               JObject rightObj = JObject.FromObject(resp.Attributes["right"]);
                               JObject orgObj = JObject.FromObject(resp.Attributes["org"]);
                               
                               resp.Attributes["right"] = rightObj.ToObject<OrgRight>();
                               resp.Attributes["org"] = orgObj.ToObject<Org>();

                               args.Status = 1;
                           } else
                           {
                               // A non-OK reply still passes resp as Result, so the subscriber can
                               // read the server's status and message.
                               args.Status = 0;
                           }

                           args.Result = resp;
                           
                           args.Tag = "1";
                           this.ApiResult(this, args);
                       }
                   })
                   .OnFail(webexception =>
                   {
                       //error handling here
                       args.Message = webexception.Message;
                       args.Status = 0;
                       args.Tag = "1";
                       this.ApiResult(this, args);

                   })
                   .Go();
            }
            catch (WebException webexception)
            {
                args.Message = webexception.Message;
                args.Status = 0;
                args.Tag = "1";
                this.ApiResult(this, args);

            }
        }

        public void GetOrgByUserId(String usrId)
        {
            String apiUrl = SystemConfig.Ins().GwUrl + "/org/user/" + usrId;

            Dictionary<string, string> param = new Dictionary<string, string>();

            String signParam = SignUtil.BuildGet(param, SystemConfig.Ins().UserInfo.Sign);

            String url = apiUrl + "?" + signParam;

            ApiEventArgs args = new ApiEventArgs();
            try
            {
                JumpKick.HttpLib.Http.Get(url)
                   .OnSuccess(result =>
                   {
                       // An empty or null body returns without raising ApiResult, so the
                       // subscriber gets no notification for that request.
                       if (result == null || result == "")
                       {
                           // load from server faild
                           // 可能服务器错误,暂时不去删除
                           return;
                       }
                       JObject resultObj = JObject.Parse(result);
                       if (resultObj != null)
                       {
                           // This reply is mapped straight to an Org, with no status envelope and
                           // no status check.
                           Org org = resultObj.ToObject<Org>();

                           args.Status = 1;
                           args.Result = org;
                           args.Tag = "0";
                           this.ApiResult(this, args);
                           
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
            }catch (WebException webexception)
            {
                args.Message = webexception.Message;
                args.Status = 0;
                args.Tag = "0";
                this.ApiResult(this, args);
            }
        }
    }
}
