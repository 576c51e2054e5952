/*
 * Only loads the XAML content; no DataContext is set here, so bindings use whatever the control
 * inherits from its parent.
 */
namespace TeView.View.Bms
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// ProgramView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgramView : UserControl
    {
        public ProgramView()
        {
            this.InitializeComponent();
        }
    }
}
