/*
 * Loads the control's XAML content and makes a new WarnStatusVm, created per instance, its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using TeView.ViewModel.Bms.Real;

namespace TeView.View.Bms.Real
{
    /// <summary>
    /// WarnStatusView.xaml 的交互逻辑
    /// </summary>
    public partial class WarnStatusView : UserControl
    {
        public WarnStatusView()
        {
            this.InitializeComponent();

            this.DataContext = new WarnStatusVm();


        }

    }
}
