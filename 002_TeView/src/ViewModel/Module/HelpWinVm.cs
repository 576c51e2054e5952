/*
 * Backs the help window with two commands. One closes the window given as the command parameter,
 * and the other toggles the Window property between maximized and normal. The bus status and data
 * callbacks are left empty.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.JsonModel;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Util;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Module
{
    public class HelpWinVm : CommunBusVm
    {

        #region 初始化

        public HelpWinVm()
        {
        }

       /// <summary>
       /// Must be set to the help window for FullSrceenCommand to act; while it is null the command
       /// does nothing.
       /// </summary>
       public Window Window { get; set; }

        #endregion 

        #region command

         public ICommand CloseWindowCmd
         {
             get
             {
                 // The command is built once: Cmd() is tried first, and RegCmd runs only when it
                 // yields null. RegCmd receives the action, a 300 ms TimeSpan, a flag and a
                 // handler that logs the exception.
                 ICommand cmd = Cmd();
                 if (cmd == null)
                 {
                     cmd = RegCmd(
                         window =>
                         {
                             if (window != null)
                             {
                                 Window win = window as Window;
                                 // A parameter that is not a Window is ignored.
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

        public ICommand FullSrceenCommand
        {
            get
            {
                return Cmd() ??
                    RegCmd(
                        () =>
                        {
                            if (Window != null)
                            {
                                // Any state other than Maximized, Minimized included, goes to
                                // Maximized.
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
                        TimeSpan.FromMilliseconds(300),
                        true,
                        ex =>
                        {
                            logger.Error(ex.ToString());
                        });
            }
        }

        #endregion

        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
        }
    }
}
