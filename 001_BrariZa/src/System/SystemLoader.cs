/*
 * Handles start-up network work. Start checks that the gateway host is reachable, sets
 * SystemContext.Online, and if it is reachable tries an automatic login with the saved
 * credentials. LoadCompleted fires only when LoginHandler reports a result, so it is never raised
 * offline or without credentials. LoadDeviceType separately fetches the device type list and
 * stores a filtered copy in SystemConfig.
 */
using System;
using System.Collections.Generic;
using BrariZa.Api;
using BrariZa.Handler;
using BrariZa.Model;
using BrariZa.Util;

namespace BrariZa.System
{
    public class SystemLoader
    {
        private DeviceTypeApi devApi;
        private int progress = 0;
        private String progressTxt = "";

        public event LoadCompletedHandler LoadCompleted;
        public delegate void LoadCompletedHandler(Object sender, EventArgs e);
        public void Start()
        {
            String url = SystemConfig.Ins().GwUrl;
            url = url.Replace("http://", "");
            if (NetworkUtil.IsNetAvailable(url))
            {
                SystemContext.Online = true;
                AutoLogin();
            }
            else
            {
                // 非联网模式
                SystemContext.Online = false;
            }
        }

        void devApi_ApiResult(object sender, ApiEventArgs e)
        {
            // Only status 1 updates the list; any other status leaves the previous DevTypeList in
            // place.
            if (e.Status == 1)
            {
                if (e.Result != null)
                {
                    // 屏蔽電池管理器显示（v3.2）
                    List<DeviceType> devTypes = e.Result as List<DeviceType>;
                    // RemoveAll filters in place, so the result object itself loses types 9 and
                    // 10.
                    devTypes.RemoveAll(found => found.DevType == 9 || found.DevType == 10);

                    SystemConfig.Ins().DevTypeList = devTypes;
                }
            }
        }

        public void LoadDeviceType()
        {
            // Each call creates a new API object with its own handler, so repeated calls send
            // separate requests, and each reply overwrites DevTypeList.
            devApi = new DeviceTypeApi();
            devApi.ApiResult += new DeviceTypeApi.ApiEventHandler(devApi_ApiResult);
            String url = SystemConfig.Ins().GwUrl + "/device/type/all";
            devApi.LoadDevType(url);
        }

        private void AutoLogin()
        {
            UserInfo userInfo = SystemConfig.Ins().UserInfo;
            // Returns with no event raised when the user ID or the saved password is missing.
            if (userInfo == null || userInfo.UserId == null || userInfo.Password == null)
                return;

            String devId = PCSystemInfo.GetCpuID();
            String url = SystemConfig.Ins().GwUrl + "/verify/sign/login";
            LoginParms parms = new LoginParms();
            parms.GwUrl = url;
            parms.UserId = userInfo.UserId;
            parms.Password = userInfo.Password;
            parms.OrginPwd = "";
            parms.DeviceId = devId;
            parms.DevType = "1"; // 手机类型
            parms.SoftType = "3"; // 软件终端
            parms.AppVersion = "3.1"; // 版本号

            // A handler is added to the shared LoginHandler on every call, so running Start twice
            // raises LoadCompleted twice for each login result.
            SystemContext.LoginHandler.LoginResult += new LoginHandler.LoginEventHandler(LoginHandler_LoginResult);
            SystemContext.LoginHandler.Login(parms);
        }

        void LoginHandler_LoginResult(object sender, LoginEventArgs e)
        {
            // Raised for every login result, success or failure, since the event arguments are not
            // checked.
            LoadCompleted.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// No code in this class changes progress or progressTxt, so these always return 0 and an
        /// empty string.
        /// </summary>
        public int GetProgress() {
            return progress;
        }

        public String GetProgressText()
        {
            return progressTxt;
        }
    }
}
