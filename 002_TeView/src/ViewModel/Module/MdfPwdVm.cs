using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrariZa.Api;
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
    /// <summary>
    /// Password-change view model: sends the request through UserApi and reports the outcome in
    /// ErrorMsg.
    /// </summary>
    public class MdfPwdVm : CommunBusVm
    {
        private UserApi userApi;
        private Window winMdf = null;

        public MdfPwdVm() : base()
        {
            userApi = new UserApi();
            // Results arrive through the ApiResult event, not from the ModifyPassword call.
            userApi.ApiResult += UserApi_ApiResult;
        }

        private void UserApi_ApiResult(object sender, ApiEventArgs e)
        {
            // Only results tagged "mdf_pwd" are handled; any other result from this UserApi is
            // ignored.
            if(e.Tag== "mdf_pwd")
            {
                // On success the message is set and the window the command came from is closed,
                // through its Dispatcher since the answer arrives on a pool thread.
                if (e.Status == 1)
                {
                    this.ErrorMsg = ResourcesHelper.GetResource("user_mdf_pwd_ok");
                    if (winMdf != null)
                    {
                        this.winMdf.Dispatcher.BeginInvoke(new Action(() => this.winMdf.Close()));
                    }
                }
                else
                {
                    // The failure text has the server message appended in parentheses.
                    this.ErrorMsg = ResourcesHelper.GetResource("user_mdf_pwd_fail") + "(" + e.Message+")";
                }
            }
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
        }

        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
        }

        public ICommand ModifyPwdCmd
        {
            get
            {
                return this.Cmd("ModifyPwdCmd") ??
                       this.RegCmd(
                           MdfPwdWin =>
                           {
                               if (MdfPwdWin != null)
                               {
                                   MdfPwdView win = MdfPwdWin as MdfPwdView;
                                   if (win != null)
                                   {
                                        string pwdTxt = win.PwdTxt.Password;
                                        string pwdTxt2= win.PwdTxt2.Password;
                                        string pwdTxt3= win.PwdTxt3.Password;
                                       // The second and third boxes must match, otherwise no
                                       // request is sent.
                                       winMdf = win;
                                       if(pwdTxt2!=pwdTxt3)
                                       {
                                            this.ErrorMsg = "new password not ";
                                            return;
                                       }
                                       // Sends the first and second box values with this view
                                       // model's own UserName, which must be set before the
                                       // command runs.
                                       this.userApi.ModifyPassword(this.UserName, pwdTxt, pwdTxt2);
                                   }
                               }
                           },
                           TimeSpan.FromMilliseconds(300),
                           true,
                           ex =>
                           {
                               logger.Error(ex.ToString());
                           },
                           null,
                           "ModifyPwdCmd");
            }
        }

        public ICommand CloseWindowCmd
        {
            get
            {
                ICommand ICmd = this.Cmd("CloseWindowCmd");
                if (ICmd == null)
                {
                    ICmd = this.RegCmd(
                        loginWin =>
                        {
                            // The command parameter must be the window to close; null or a
                            // non-Window is ignored.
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
                        },
                        null,
                        "CloseWindowCmd");
                }
                return ICmd;
            }
        }

        public string UserName { get => this.Get<string>(default(string)); set => this.Set(value); }
        public string Password { get => this.Get<string>(default(string)); set => this.Set(value); }

        public string ErrorMsg { get => this.Get<string>(default(string)); set => this.Set(value); }

        public Window Win
        {
            get;
            set;
        }
    }
}
