/*
 * Loads the control's XAML content and then makes a new GrantSnVm, created once per control
 * instance, its DataContext.
 */
namespace TeView.View.Bms.Product
{
    using NLog;
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Product;

    /// <summary>
    /// GrantSNView.xaml 的交互逻辑
    /// </summary>
    public partial class GrantSNView : UserControl
    {
        public GrantSNView()
        {
            this.InitializeComponent();

            this.DataContext = new GrantSnVm();
        }
    }
}
