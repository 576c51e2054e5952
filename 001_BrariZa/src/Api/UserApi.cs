/*
 * Posts a password change to GwUrl + "/user/pwd" as a form with userId, oldPwd and newPwd, and
 * raises ApiResult tagged "mdf_pwd". The server's ResponseResult is passed as Result. Status is 1
 * only when its status is "OK"; otherwise Status is 0 and the message is the server's. Network
 * failures give Status 0 with the exception text. Unlike the GET lookups, this request is not
 * signed.
 */
using JumpKick.HttpLib;
using Newtonsoft.Json.Linq;
using BrariZa.Model;
using BrariZa.System;
using BrariZa.Util;

namespace BrariZa.Api
{
    public class UserApi
    {
        public event ApiEventHandler ApiResult;
        public delegate void ApiEventHandler(object sender, ApiEventArgs e);

        public void ModifyPassword(string usrId, string oldPwd, string newPwd)
        {
            string url = SystemConfig.Ins().GwUrl + "/user/pwd";

            ApiEventArgs args = new ApiEventArgs();
            // The tag is set once, before the request, so every outcome carries it.
            args.Tag = "mdf_pwd";

            try
            {
                JumpKick.HttpLib.Http.Post(url)
                    .Form(new { userId = usrId, oldPwd = oldPwd, newPwd = newPwd})
                    .OnSuccess(result =>
                    {
                        JObject resultObj = JObject.Parse(result);
                        if (resultObj != null)
                        {
                            ResponseResult resp = resultObj.ToObject<ResponseResult>();

                            if (resp.Status == "OK")
                            {
                                args.Status = 1;

                            }
                            else
                            {
                                args.Status = 0;
                                args.Message = resp.Message;
                            }

                            args.Result = resp;

                            this.ApiResult(this, args);
                        }
                    })
                    .OnFail(webexception =>
                    {
                        args.Message = webexception.Message;
                        args.Status = 0;

                        this.ApiResult(this, args);

                    })
                    .Go();

            }
            catch (global::System.Net.WebException webexception)
            {
                args.Message = webexception.Message;
                args.Status = 0;

                this.ApiResult(this, args);
            }
        }
    }
}
