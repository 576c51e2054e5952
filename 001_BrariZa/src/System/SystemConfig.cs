/*
 * Process-wide settings singleton: gateway and download URLs, app mode, the current user with its
 * token, the cached device type list, and four working folders. LoadConfig swaps the instance for
 * one read from system_info.json. UpdateInfo writes the current instance back, putting a random
 * prefix in front of the password for the write only. IsLogin and Logout both depend on whether
 * UserInfo.Sign is set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BrariZa.Model;
using BrariZa.Util;
using BrariZa.JsonModel;

namespace BrariZa.System
{
    public class SystemConfig
    {
        private static SystemConfig _info;
        /// <summary>
        /// Creates the instance on first call. LoadConfig may later replace _info, so read Ins()
        /// again each time rather than keep an older reference.
        /// </summary>
        public static SystemConfig Ins()
        {
            if (_info == null)
            {
                _info = new SystemConfig();
            }
            return _info;
        }

        public int AppMode { get; set; }

        /// <summary>
        /// Every new instance starts with an empty UserInfo, so IsLogin stays false until a Sign is
        /// assigned.
        /// </summary>
        private SystemConfig()
        {
            UserInfo = new UserInfo();
            GwUrl = "http://gw.vendor.example";
            SoftUrl = "http://www.vendor.example//download//";
            AppMode = AppModeEnum.Single;
        }

        // 加载配置文件
        public void LoadConfig()
        {
            Init(_info);
            String file = _info.ConfigPath + "\\system_info.json";
            if (_info.ConfigPath != null && File.Exists(file))
            {
                string json = File.ReadAllText(file);
                var obj = JsonConvert.DeserializeObject(json);
                if (obj != null)
                {
                    JObject jObject = JObject.Parse(obj.ToString());
                    SystemConfig sys_info = jObject.ToObject<SystemConfig>();
                    if (sys_info.UserInfo != null && sys_info.UserInfo.Password != null)
                    {
                        // Removes the six characters UpdateInfo put in front of the password, so a
                        // stored value shorter than six characters makes Substring throw.
                        sys_info.UserInfo.Password = sys_info.UserInfo.Password.Substring(6);
                    }
                    _info = sys_info;

                    // The folder paths are JsonIgnore, so the loaded instance has them null, and
                    // this second Init fills in the defaults again.
                    Init(_info);                  
                }
            }
        }

        /// <summary>
        /// The parameter hides the static _info, so only the object passed in is changed. Any
        /// folder path that is null or empty becomes a subfolder of the current working directory,
        /// created if absent. Paths that are already set are kept and not checked.
        /// </summary>
        private void Init(SystemConfig _info)
        {
            String root = Environment.CurrentDirectory;
            if (_info.ConfigPath == null || _info.ConfigPath == "")
            {
                if (!Directory.Exists(root + "\\Config"))
                {
                    Directory.CreateDirectory(root + "\\Config");
                }
                _info.ConfigPath = root + "\\Config";
            }

            if (_info.SoftPath == null || _info.SoftPath == "")
            {
                if (!Directory.Exists(root + "\\Soft"))
                {
                    Directory.CreateDirectory(root + "\\Soft");
                }
                _info.SoftPath = root + "\\Soft";
            }

            if (_info.LogPath == null || _info.LogPath == "")
            {
                if (!Directory.Exists(root + "\\Log"))
                {
                    Directory.CreateDirectory(root + "\\Log");
                }
                _info.LogPath = root + "\\Log";
            }

            if (_info.DataPath == null || _info.DataPath == "")
            {
                if (!Directory.Exists(root + "\\Data"))
                {
                    Directory.CreateDirectory(root + "\\Data");
                }
                _info.DataPath = root + "\\Data";
            }
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        public void UpdateInfo()
        {
            try
            {
                String file = Ins().ConfigPath + "\\system_info.json";

                UserInfo userInfo = Ins().UserInfo;
                if (userInfo != null && userInfo.Password != null)
                {
                    // The prefix comes from GetRandomNum(6). The Substring(6) calls here and in
                    // LoadConfig assume it is exactly six characters long.
                    userInfo.Password = RandomCodeUtil.GetRandomNum(6) + userInfo.Password;
                }

                // Only properties without JsonIgnore are saved: AppMode, UserInfo, GwUrl and
                // SoftUrl.
                String json = JsonConvert.SerializeObject(Ins());
                if (!string.IsNullOrEmpty(json))
                {
                    using (FileStream fs = new FileStream(file,
                       FileMode.Create,
                       FileAccess.Write))
                    {
                        fs.Lock(0, fs.Length);
                        StreamWriter sw = new StreamWriter(fs);
                        sw.Write(json);
                        //使用完文件马上解锁 不然会拍偶尔出现个毛病
                        fs.Unlock(0, fs.Length);
                        sw.Flush();
                    }

                    if (userInfo.Password != null)
                    {
                        userInfo.Password = userInfo.Password.Substring(6);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only printed, and the caller gets no sign that the save failed.
                Console.WriteLine("保存文件失败!" + ex.Message);
            }
        }
   
        // 判断是否登录
        public bool IsLogin()
        {
            if (Ins().UserInfo != null && Ins().UserInfo.Sign != null)
            {
                return true;
            }
            return false;
        }

        public void Logout()
        {
            // Clears the token and the password, then saves. The next AutoLogin therefore returns
            // early for lack of a password.
            UserInfo.Sign = null;
            _info.UserInfo.Password = null;
            UpdateInfo();
        }

        /// <summary>
        /// Null after every start until SystemLoader.LoadDeviceType gets a successful reply,
        /// because JsonIgnore keeps it out of the saved file.
        /// </summary>
        [JsonIgnore]
        public List<DeviceType> DevTypeList { get; set; }

        public UserInfo UserInfo { get; set; }
        
        public string GwUrl { get; set; }

        public string SoftUrl { get; set; }

        [JsonIgnore]
        public String ConfigPath { get; set; }

        [JsonIgnore]
        public String SoftPath { get; set; }

        [JsonIgnore]
        public String LogPath { get; set; }

        [JsonIgnore]
        public String DataPath { get; set; }
    }
}
