/*
 * Loads the control's XAML content and then makes a new VoltCurrentChartVm, created per instance,
 * its DataContext.
 */
namespace TeView.View.Bms.Real
{
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Real;

    /// <summary>
    /// VoltCurentChartView.xaml 的交互逻辑
    /// </summary>
    public partial class VoltCurentChartView : UserControl
    {
        public VoltCurentChartView()
        {
            this.InitializeComponent();

            this.DataContext = new VoltCurrentChartVm();
        }
    }
}
