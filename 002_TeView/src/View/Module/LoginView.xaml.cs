using System.Windows;

namespace TeView.View.Module
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
