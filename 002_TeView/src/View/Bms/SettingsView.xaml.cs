/*
 * Only loads the XAML content and sets no DataContext of its own, so bindings use one inherited
 * from the parent.
 */
using System.Windows;
using System.Windows.Controls;
using TeView.View.Bms.Setting;

namespace TeView.View.Bms
{
    /// <summary>
    /// SettingsView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            this.InitializeComponent();
        }
    }
}
