/*
 * Backs the password-change window. The command reads the old, new and repeated passwords from the
 * MdfPwdView passed as its parameter and checks that the two new entries match. It then asks its
 * own UserApi to change the password for UserName. The API's ApiResult event, subscribed in the
 * constructor, shows a success or failure message and closes the window on success.
 */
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
    public class MdfPwdVm : CommunBusVm
    {
        /// <summary>
        /// Created and owned by this model; its ApiResult event feeds UserApi_ApiResult.
        /// </summary>
        private UserApi userApi;
        /// <summary>
        /// The window from the latest command call, kept so the result handler can close it.
        /// </summary>
        private Window winMdf = null;

        public MdfPwdVm() : base()
        {
            userApi = new UserApi();
            userApi.ApiResult += UserApi_ApiResult;
        }

        private void UserApi_ApiResult(object sender, ApiEventArgs e)
        {
            // Only results tagged "mdf_pwd" are handled; any others from the same UserApi are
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
                    // The API's reason follows the failure text in brackets, as in fail text plus
                    // "(reason)".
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
                return Cmd() ??
                       RegCmd(
                           mdfPwdWin =>
                           {
                               if (mdfPwdWin != null)
                               {
                                   MdfPwdView win = mdfPwdWin as MdfPwdView;
                                   if (win != null)
                                   {
                                        // Passwords are read straight from the view's PasswordBox
                                        // controls, since the view itself is the command
                                        // parameter.
                                        string oldPwd = win.OldPwdTxt.Password;
                                        string newPwd= win.NewPwdTxt.Password;
                                        string newPwdAgain= win.NewPwdAgainTxt.Password;
                                       // winMdf is stored before the check, so it refers to the
                                       // latest window even when the check stops the request.
                                       winMdf = win;
                                       // The new password and its repeat must match exactly; the
                                       // old password is not checked here.
                                       if(newPwd!=newPwdAgain)
                                       {
                                            this.ErrorMsg = "new password not ";
                                            return;
                                       }
                                       // The answer comes back through ApiResult and is handled in
                                       // UserApi_ApiResult.
                                       this.userApi.ModifyPassword(this.UserName, oldPwd, newPwd);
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
        }

        public ICommand CloseWindowCmd
        {
            get
            {
                ICommand cmd = Cmd();
                if (cmd == null)
                {
                    // Built once like the other commands; it closes the window passed as the
                    // parameter and ignores anything that is not a Window.
                    cmd = RegCmd(
                        window =>
                        {
                            if (window != null)
                            {
                                Window win = window as Window;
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

        public string UserName { get => Get<string>(); set => Set(value); }
        public string Password { get => Get<string>(); set => Set(value); }

        public string ErrorMsg { get => Get<string>(); set => Set(value); }

        public Window Win
        {
            get;
            set;
        }
    }
}
