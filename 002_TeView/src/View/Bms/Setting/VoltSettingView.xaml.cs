/*
 * Loads the control's XAML content and then makes a new VoltSettingVm, created per instance, its
 * DataContext.
 */
namespace TeView.View.Bms.Setting
{
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Setting;

    /// <summary>
    /// VoltSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class VoltSettingView : UserControl
    {
        public VoltSettingView()
        {
            this.InitializeComponent();
            this.DataContext = new VoltSettingVm();
        }
    }
}
