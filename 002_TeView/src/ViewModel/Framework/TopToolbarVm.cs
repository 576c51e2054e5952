/*
 * Backs the top toolbar: page tabs, login and logout, language, app-mode switching, About, and the
 * window buttons. ChangePage highlights the chosen tab and forwards the same tag to MainContentVm,
 * which shows the matching view, so both classes must agree on the four tags. Login texts are
 * rebuilt by UpdateByLogin, which runs at start, after logout, on each LoginResult event and after
 * a language change. The class sits on the communication bus only through empty overrides.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Handler;
using BrariZa.Ptcl;
using BrariZa.System;
using TeView.Common;
using TeView.View.Module;
using TeView.ViewModel.Base;
using BrariZa.JsonModel;

namespace TeView.ViewModel.Framework
{
    public class TopToolbarVm : CommunBusVm
    {

        /// <summary>
        /// Starts with the device-list tab highlighted. In Single mode the device-list width is 0
        /// and the button offers parallel mode; in any other mode the width is 90 and the button
        /// offers single mode.
        /// </summary>
        public TopToolbarVm()
        {
            LangBtnText = ResourcesHelper.GetResource("sys_lang_en");
            // Subscribing here means a login completed in the LoginView dialog refreshes the
            // toolbar texts.
            SystemContext.LoginHandler.LoginResult += LoginHandler_LoginResult;
            DeviceListColor = "White";
            RealColor = "Transparent";
            SettingColor = "Transparent";
            ProductColor = "Transparent";
            UpdateByLogin();
            DevListWidth = 0;
            if (SystemConfig.Ins().AppMode == AppModeEnum.Single)
            {
                ChgAppModeText = ResourcesHelper.GetResource("app_mode_parallel");
            }
            else
            {
                ChgAppModeText = ResourcesHelper.GetResource("app_mode_single");
                DevListWidth = 90;
            }

        }

        public int DevListWidth { get => Get<int>(); set => Set(value); }
        public string DeviceListColor { get => Get<string>(); set => Set(value); }
        public string RealColor { get => Get<string>(); set => Set(value); }
        public string SettingColor { get => Get<string>(); set => Set(value); }
        public string ProductColor { get => Get<string>(); set => Set(value); }

        public string WelcomeTxt { get => Get<string>(); set => Set(value); }
        public string LangBtnText { get => Get<string>(); set => Set(value); }
        public string LoginBtnText { get => Get<string>(); set => Set(value); }
        public string ChgAppModeText { get => Get<string>(); set => Set(value); }

        public MainContentVm MainContentVm { get; set; }
        

        public ICommand LoginOutCmd
        {
            // When logged in, this logs out and refreshes the texts immediately. Otherwise it
            // opens LoginView modally, and the texts are refreshed later through LoginResult
            // rather than here.
            get => Cmd() ?? RegCmd(param => 
                {
                    if (SystemConfig.Ins().IsLogin())
                    {
                        SystemConfig.Ins().Logout();
                        UpdateByLogin();
                    }
                    else
                    {
                        LoginView lv= new LoginView();
                        lv.ShowInTaskbar = false;
                        lv.Topmost = true;
                        lv.ShowDialog();
                    }
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(ex.ToString()); }
                 );
        }
        private void LoginHandler_LoginResult(object sender, LoginEventArgs e)
        {
            UpdateByLogin();
        }

        /// <summary>
        /// Texts are fetched from resources on every call, which is why the language command calls
        /// this again after switching.
        /// </summary>
        private void UpdateByLogin()
        {
            if (SystemConfig.Ins().IsLogin())
            {
                LoginBtnText = ResourcesHelper.GetResource("user_logout");
                WelcomeTxt = ResourcesHelper.GetResource("welcome_user") + SystemConfig.Ins().UserInfo.NickName;
                
            }
            else
            {
                LoginBtnText = ResourcesHelper.GetResource("user_login");
                WelcomeTxt = "";
            }
            
        }




        /// <summary>
        /// An unrecognised tag leaves the tab colours unchanged but is still passed to
        /// MainContentVm, which then shows the device list. A null tabName throws at ToString, and
        /// MainContentVm must be assigned first.
        /// </summary>
        internal void ChangePage(string tabName)
        {
            string tag = tabName.ToString();
            if (tag == "device_list_view")
            {
                DeviceListColor = "White";
                RealColor = "Transparent";
                SettingColor = "Transparent";
                ProductColor = "Transparent";
            }
            else if (tag == "real_data_view")
            {
                DeviceListColor = "Transparent";
                RealColor = "White";
                SettingColor = "Transparent";
                ProductColor = "Transparent";
            }
            else if (tag == "setting_view")
            {
                DeviceListColor = "Transparent";
                RealColor = "Transparent";
                SettingColor = "White";
                ProductColor = "Transparent";
            }
            else if (tag == "program_sn_view")
            {
                DeviceListColor = "Transparent";
                RealColor = "Transparent";
                SettingColor = "Transparent";
                ProductColor = "White";
            }
            MainContentVm.Content = tag;
        }

        /// <summary>
        /// 数据包接收回调
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="msg"></param>
        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
             
        }

     

        /// <summary>
        /// The toolbar ignores bus status changes, just as it ignores incoming data.
        /// </summary>
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            
        }

        public ICommand AboutCmd
        {
            get => Cmd() ?? RegCmd(param =>
                {
                    string title = ResourcesHelper.GetResource("app_title");
                    // Shows the title followed by the executing assembly's version.
                    MessageBox.Show(title + " " + Assembly.GetExecutingAssembly().GetName().Version, title);
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(ex.ToString()); }
            );
        }

        public ICommand ChangeLangCmd
        {
            get => Cmd() ?? RegCmd(() =>
            {
                // Any language other than en switches to en. After each switch the button gets the
                // other language's label, and UpdateByLogin re-reads the login and welcome texts
                // in the new language.
                if (SystemContext.CurrentLang == "en")
                {
                    LangUtil.ChangeLang("zh-CN");
                    LangBtnText = ResourcesHelper.GetResource("sys_lang_en");
                }
                else
                {
                    LangUtil.ChangeLang("en");
                    LangBtnText = ResourcesHelper.GetResource("sys_lang_zh_CN");
                }
                UpdateByLogin();
            },
                TimeSpan.FromMilliseconds(300), true,
                                ex => { logger.Error(ex.ToString()); }
                );
        }

        public ICommand ChageAppModeCmd
        {
            get => Cmd() ?? RegCmd(param =>
            {
                // Flips between Single and the other mode and calls UpdateInfo. It then starts a
                // new Teview.exe from the application base directory and shuts this instance down,
                // because AppMode is read only in constructors.
                if (SystemConfig.Ins().AppMode == AppModeEnum.Single)
                {
                    SystemConfig.Ins().AppMode = 1;
                }
                else
                {
                    SystemConfig.Ins().AppMode = AppModeEnum.Single;
                }
                SystemConfig.Ins().UpdateInfo();
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "Teview.exe";
                process.StartInfo.UseShellExecute = false;
                process.Start();

                Application.Current.Shutdown();
            },
                TimeSpan.FromMilliseconds(300), true,
                                ex => { logger.Error(ex.ToString()); }
                );
        }


        public ICommand ChagePageCmd
        {
            get => Cmd() ?? RegCmd(tabName =>
                {
                    // The command parameter must be a string tab tag; the cast throws for any
                    // other type.
                    ChangePage((string)tabName);
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(ex.ToString()); }
                 );
        }
        public ICommand CloseCommand
        {
            get => Cmd() ?? RegCmd(param =>
                {

                    Application.Current.Shutdown();
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(ex.ToString()); }
            );
        }

        public ICommand FullSrceenCommand
        {
            get => Cmd() ?? RegCmd(param =>
                {
                    // Window must be assigned by the view; while it is null, both window commands
                    // do nothing. This one toggles only between Maximized and Normal, so a
                    // minimized window becomes maximized.
                    if (Window != null)
                    {
                        if (Window.WindowState == WindowState.Maximized)
                        {
                            Window.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            Window.WindowState = WindowState.Maximized;
                        }
                    }
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(ex.ToString()); }
                 );
        }

        public ICommand MinSrceenCommand
        {
            get => Cmd() ?? RegCmd(param =>
                {
                    if (Window != null)
                    {
                        Window.WindowState = WindowState.Minimized;
                    }
                },
                 TimeSpan.FromMilliseconds(300), true,
                                 ex => { logger.Error(">>" + ex); }
                 );
        }

        public Window Window { get; set; }
    }
}
