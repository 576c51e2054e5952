/*
 * Makes a RealDataVm the DataContext and links it to the view models that the child views
 * baseDataView, voltChartView, warnStatusView and voltCurentChartView created for themselves.
 */
using System.Windows;
using System.Windows.Controls;
using TeView.View.Bms.Real;
using TeView.ViewModel.Bms;
using TeView.ViewModel.Bms.Real;

namespace TeView.View.Bms
{
    /// <summary>
    /// RealDataView.xaml 的交互逻辑
    /// </summary>
    public partial class RealDataView : UserControl
    {
        public RealDataView()
        {
            this.InitializeComponent();

            RealDataVm realDataVm = new RealDataVm();

            this.DataContext = realDataVm;

            // The child views exist only after InitializeComponent. If a child's DataContext is
            // not of the cast type, the property stays null.
            realDataVm.BaseDataVm = baseDataView.DataContext as BaseDataVm;

            realDataVm.VoltChartVm = voltChartView.DataContext as VoltChartVm;

            realDataVm.WarnStatusVm = warnStatusView.DataContext as WarnStatusVm;

            realDataVm.VoltCurrentChartVm = voltCurentChartView.DataContext as VoltCurrentChartVm;
        }
    }
}
