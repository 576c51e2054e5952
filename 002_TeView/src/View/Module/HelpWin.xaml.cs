/*
 * Code-behind for the help window: it hands the window to a new HelpWinVm and makes that its
 * DataContext.
 */
using System.Windows;
using TeView.ViewModel.Module;

namespace TeView.View.Module
{
    public partial class HelpWin : Window
    {
        public HelpWin()
        {
            InitializeComponent();
            HelpWinVm vm = new HelpWinVm();
            vm.Window = this;
            DataContext = vm;
        }
    }
}
