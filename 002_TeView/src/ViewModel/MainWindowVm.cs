/*
 * Groups the footer, main content and top toolbar view models for the main window; the constructor
 * sets none of them, so each stays null until assigned.
 */
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using BrariZa;
using BrariZa.JsonModel;
using BrariZa.Ptcl;
using BrariZa.System;
using TeView.Common;
using TeView.View;
using TeView.ViewModel.Base;

namespace TeView.ViewModel
{
    public class MainWindowVm : BaseViewModel
    {
        public MainWindowVm()
        {
        }

        public Framework.FootViewVm FootViewVm { get; set; }
        public Framework.MainContentVm MainContentVm { get; set; }

        public Framework.TopToolbarVm TopToolbar { get; set; }

    }
}
