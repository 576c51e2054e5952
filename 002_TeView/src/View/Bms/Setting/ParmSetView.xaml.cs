/*
 * Loads the control's XAML content and makes a new ParmSetVm, created per instance, its
 * DataContext.
 */
namespace TeView.View.Bms.Setting
{
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Setting;

    /// <summary>
    /// ParmSetView.xaml 的交互逻辑
    /// </summary>
    public partial class ParmSetView : UserControl
    {
        public ParmSetView()
        {
            this.InitializeComponent();
            this.DataContext = new ParmSetVm();
        }
    }
}
