/*
 * Loads the control's XAML content and makes a new FunCtrlVm, created per instance, its
 * DataContext.
 */
namespace TeView.View.Bms.Setting
{
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Setting;

    /// <summary>
    /// FunCtrlView.xaml 的交互逻辑
    /// </summary>
    public partial class FunCtrlView : UserControl
    {
        public FunCtrlView()
        {
            this.InitializeComponent();
            this.DataContext = new FunCtrlVm();
        }
    }
}
