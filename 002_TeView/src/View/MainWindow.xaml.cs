/*
 * Builds the main window's view model tree by hand. The footer, page content and toolbar view
 * models are joined to the named controls from the XAML, and the device list page is opened last,
 * once every link exists.
 */
using System.Windows;
using TeView.ViewModel;
using TeView.ViewModel.Bms;
using TeView.ViewModel.Framework;

namespace TeView.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // realDataView's DataContext must already be a RealDataVm once InitializeComponent
            // returns, or the cast for the footer below gives null and throws.
            MainWindowVm vm = new MainWindowVm();
            vm.FootViewVm = new FootViewVm();
            // The footer's record count shows on the live-data page.
            vm.FootViewVm.BaseDataVm = (realDataView.DataContext as RealDataVm).BaseDataVm;
            vm.MainContentVm = new MainContentVm();
            vm.MainContentVm.DeviceListView = deviceList;
            vm.MainContentVm.RealDataView = realDataView;
            vm.MainContentVm.SettingView = settingsView;
            vm.MainContentVm.ProductView = programView;
            vm.TopToolbar = new TopToolbarVm();
            vm.TopToolbar.MainContentVm = vm.MainContentVm;
            vm.TopToolbar.Window = this;
            DataContext = vm;

            vm.TopToolbar.ChangePage("device_list_view");
        }
    }
}
