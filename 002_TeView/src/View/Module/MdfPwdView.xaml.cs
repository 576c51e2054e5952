using System.Windows;

namespace TeView.View.Module
{
    public partial class MdfPwdView : Window
    {
        public MdfPwdView()
        {
            InitializeComponent();
        }
    }
}
