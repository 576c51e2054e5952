/*
 * Creates a VoltChartVm, hands it the LiveCharts chart declared in the XAML as voltLiveChartView,
 * and then makes it the DataContext, so the view model can work on the chart directly.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;
using TeView.ViewModel.Bms.Real;

namespace TeView.View.Bms.Real
{
    /// <summary>
    /// VoltChartView.xaml 的交互逻辑
    /// </summary>
    public partial class VoltChartView : UserControl
    {
        public VoltChartView()
        {
            this.InitializeComponent();

            VoltChartVm voltChartVm = new VoltChartVm();   

            voltChartVm.CartesianChart = voltLiveChartView;

            this.DataContext = voltChartVm;


        }


    }
}
