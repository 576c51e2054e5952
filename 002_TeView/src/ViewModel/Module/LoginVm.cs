/*
 * Backs the login window. The user name is prefilled from the stored user info, and the login
 * command checks name and password and fills LoginParms for the shared LoginHandler. The handler's
 * LoginResult event closes the window on success or shows the returned message. Further commands
 * close the window, or close it and open the password-change dialog.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Handler;
using BrariZa.JsonModel;
using BrariZa.Model;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Util;
using TeView.Common;
using TeView.View.Module;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Module
{
    public class LoginVm : CommunBusVm
    {

        #region 初始化

        public LoginVm()
        {
            // Starts with no error message and with the stored user id, or an empty name when the
            // config holds no user.
            ErrorMsg = "";
            if (SystemConfig.Ins().UserInfo != null)
            {
                this.UserName = SystemConfig.Ins().UserInfo.UserId;
            }
            else
            {
                this.UserName = "";
            }
            // The handler is shared through SystemContext, so every LoginVm created adds its own
            // LoginResult subscriber to it; LoginView removes it when the window closes.
            LoginHandler = SystemContext.LoginHandler;
            LoginHandler.LoginResult += LoginHandler_LoginResult;
          
        }

        //用户名输入框
        public string UserName { get => Get<string>(); set => Set(value); }
        public string Password { get => Get<string>(); set => Set(value); }
 

        #endregion 

        #region command

        //登录命令

         public ICommand LoginCmd
         {
             get
             {
                 return Cmd() ??
                     RegCmd(
                         passwordBox =>
                         {
                             // The old message is cleared first so a new attempt does not show the
                             // previous error.
                             ErrorMsg = "";
                             // The name is checked before the password, so only one error shows at
                             // a time.
                             if (UserName == null || UserName == "")
                             {
                                 ErrorMsg = ResourcesHelper.GetResource("user_login_error_name_null");
                                 return;
                             }
                             // The command parameter must be the PasswordBox itself. Its Password
                             // is read directly, since PasswordBox.Password is not a dependency
                             // property and cannot be bound.
                             PasswordBox pwd = passwordBox as PasswordBox;
                             if (pwd.Password == null || pwd.Password == "")
                             {
                                 ErrorMsg = ResourcesHelper.GetResource("user_login_error_pwd_null");
                                 return;
                             }
                             this.Password = pwd.Password;

                             // The CPU ID is sent as the device id with the login.
                             string deviceId = PCSystemInfo.GetCpuID();
                             LoginParms parms = new LoginParms();
                             // The login path is appended to the configured gateway address.
                             parms.GwUrl = SystemConfig.Ins().GwUrl + "/verify/sign/login";
                             parms.UserId = UserName;
                             parms.Password = Password;
                             parms.DeviceId = deviceId;
                             //devType 远端协议代码 1-服务器对BMS系统，2-服务器对BMS设备, 3-服务器对第三方系统.
                             parms.DevType="1";
                             //softType 软件类型: 1-android, 2-web, 3-windows
                             parms.SoftType = "3";
                             parms.AppVersion = "1.1";
                             // The outcome is handled in LoginHandler_LoginResult, which the
                             // constructor subscribes.
                             LoginHandler.Login(parms);
                            
                         },
                         TimeSpan.FromMilliseconds(300),
                         true,
                         ex =>
                         {
                             logger.Error(ex.ToString());
                         });
             }
         }

        /// <summary>
        /// Status 1 means success: the message is cleared and Win is closed through its Dispatcher,
        /// so the close runs on the UI thread whichever thread raised the event. Any other status
        /// shows e.Message. Win must be set before a success arrives.
        /// </summary>
        internal void LoginHandler_LoginResult(object sender, LoginEventArgs e)
        {
            if(e.Status ==1)
            {
                ErrorMsg = "";

                Win.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                   
                    Win.Close();
                }));
            }
            else
            {
                ErrorMsg = e.Message;
            }
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            
        }

        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
        }

        public string ErrorMsg { get => Get<string>(); set => Set(value); }


         /// <summary>
         /// The login window this model serves; only the success path of the result handler closes
         /// it.
         /// </summary>
         public Window Win
        {
            get;
            set;
        }

         public ICommand CloseWindowCmd
         {
             get
             {
                 ICommand cmd = Cmd();
                 if (cmd == null)
                 {
                     // Closes the window passed as the parameter; a parameter that is not a Window
                     // is ignored.
                     cmd = RegCmd(
                         loginWin =>
                         {
                             if (loginWin != null)
                             {
                                 Window win = loginWin as Window;
                                 if (win != null)
                                 {
                                     win.Close();
                                 }
                             }
                         },
                         TimeSpan.FromMilliseconds(300),
                         true,
                         ex =>
                         {
                             logger.Error(ex.ToString());
                         });
                 }
                 return cmd;
             }
         }

        /// <summary>
        /// 修改密码
        /// </summary>
         public ICommand ModifyPwdCmd
         {
             get
             {
                 ICommand cmd = Cmd();
                 if (cmd == null)
                 {
                     cmd = RegCmd(
                         loginWin =>
                         {
                             // The login window is closed first. The password-change window then
                             // opens as a modal, topmost dialog kept off the taskbar, and
                             // ShowDialog blocks until it closes.
                             if (loginWin != null)
                             {
                                 Window win = loginWin as Window;
                                 if (win != null)
                                 {
                                     win.Close();
                                 }
                             }
                             MdfPwdView mdfPwdWin = new MdfPwdView();
                             mdfPwdWin.ShowInTaskbar = false;
                             mdfPwdWin.Topmost = true;
                             
                             mdfPwdWin.ShowDialog();
                           
                         },
                         TimeSpan.FromMilliseconds(300),
                         true,
                         ex =>
                         {
                             logger.Error(ex.ToString());
                         });
                 }
                 return cmd;
             }
         }
        /// <summary>
        /// Set in the constructor to the shared SystemContext handler; LoginCmd sends its request
        /// through it.
        /// </summary>
        public LoginHandler LoginHandler { get; set; }

        #endregion

    }
}
