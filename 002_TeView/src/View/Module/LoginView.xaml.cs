/*
 * Opens the sign-in window with a new LoginVm as its DataContext.
 */
using System.Windows;
using TeView.ViewModel.Module;

namespace TeView.View.Module
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            LoginVm vm = new LoginVm();
            // LoginVm closes this window when the sign-in succeeds.
            vm.Win = this;
            // Detaching on close stops LoginResult from reaching this window's view model once the
            // window is gone.
            Closed += (s, e) => vm.LoginHandler.LoginResult -= vm.LoginHandler_LoginResult;
            DataContext = vm;
        }
    }
}
