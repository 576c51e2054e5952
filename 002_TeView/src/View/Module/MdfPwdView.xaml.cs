/*
 * Code-behind for the password change window: it hands the window to a new MdfPwdVm and binds to
 * it.
 */
using System.Windows;
using TeView.ViewModel.Module;

namespace TeView.View.Module
{
    public partial class MdfPwdView : Window
    {
        public MdfPwdView()
        {
            InitializeComponent();
            MdfPwdVm vm = new MdfPwdVm();
            vm.Win = this;
            DataContext = vm;
        }
    }
}
