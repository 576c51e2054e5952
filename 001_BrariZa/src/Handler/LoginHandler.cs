/*
 * Logs a user in by posting the login fields as a form to parms.GwUrl, with the reply handled
 * asynchronously by HttpLib callbacks. On a JSON reply with status "OK", it fills the shared
 * UserInfo in SystemConfig with the user id, the nickname, a stored password and a Sign. The Sign
 * holds the token, the server clock offset, the code and a derived secret, and UpdateInfo then
 * saves the result. Every reply and every request failure is reported through LoginResult with
 * Status 1 or 0 and a message. ModifyPwd has an empty body.
 */
using System;
using JumpKick.HttpLib;
using BrariZa.Util;
using Newtonsoft.Json.Linq;
using BrariZa.Model;
using BrariZa.System;
using NLog;
namespace BrariZa.Handler
{
    /// <summary>
    /// Status is 1 on success and 0 on failure; Parms echoes the request so a listener knows which
    /// login answered.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public int Status { get; set; }
        public String Message { get; set; }
        public LoginParms Parms{ get; set; }
    }
    /// <summary>
    /// 登录处理
    /// </summary>
    public class LoginHandler
    {
        public delegate void LoginEventHandler(object sender, LoginEventArgs e);

        public event LoginEventHandler LoginResult;

        protected Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="parms"></param>
        public  void Login(LoginParms parms) {
            LoginEventArgs arg = new LoginEventArgs();
            arg.Parms = parms;
            try
            {
                Http.Post(parms.GwUrl).Form(new
                {
                    userId = parms.UserId,
                    password = parms.Password,
                    orginpwd = parms.OrginPwd,
                    deviceId = parms.DeviceId,
                    appVersion = parms.AppVersion,
                    devType = parms.DevType,
                    softType = parms.SoftType
                }).OnSuccess(result =>
                {
                    JObject jobj = JObject.Parse(result);
                    if (jobj != null)
                    {
                        string status = jobj.Value<string>("status");
                        if (status == "OK")
                        {
                            JObject attr = jobj.Value<JObject>("attributes");
                            JObject user = attr.Value<JObject>("user");
                            UserInfo userInfo = SystemConfig.Ins().UserInfo;
                            Sign sign = new Sign();
                            userInfo.UserId = parms.UserId;
                            userInfo.NickName = user.Value<string>("nickName");
                            // The password is stored as its SHA-256 hex. A value over 30
                            // characters, such as an existing 64-character hex digest, is stored
                            // unchanged instead.
                            string pwd = DigestUtils.Sha256Hex(parms.Password);
                            if (parms.Password.Length > 30)
                            {
                                pwd = parms.Password;
                            }
                            userInfo.Password = pwd;
                            sign.Token = attr.Value<string>("token");
                            long syncTime = attr.Value<long>("syncTime");
                            // Ticks count 100 ns units, so dividing by 10000 gives milliseconds
                            // since the Unix epoch in UTC. A server clock 1500 ms ahead gives a
                            // DxTime of 1500.
                            long localTime = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
                            sign.DxTime = syncTime - localTime;
                            sign.Code = attr.Value<string>("code");
                            // The secret is the MD5 hex of the token's first 6 characters followed
                            // by the code.
                            String token_part = sign.Token.Substring(0, 6);
                            sign.Secrect = DigestUtils.Md5Hex(token_part + sign.Code);
                            userInfo.Sign = sign;
                            userInfo.LoginTime = DateTime.Now;
                            //保存登录信息
                            SystemConfig.Ins().UpdateInfo();
                            arg.Status = 1;
                        }
                        else
                        {
                            arg.Status = 0;
                            arg.Message = jobj.Value<string>("message");
                        }
                        LoginResult.Invoke(this, arg);
                    }
                }).OnFail(webexception =>
                {
                    arg.Status = 0;
                    arg.Message = webexception.Message;
                    Console.Write(webexception.Message);
                    LoginResult.Invoke(this, arg);
                }).
                Go();
            }
            catch (global::System.Net.WebException ex)
            {
                logger.Error("[ERROR]-[LoginHandler]" + ex.StackTrace);
            }
        }

        public  void ModifyPwd(string userId, string pwd, string newPwd) {
        
        }
           
    }

}
