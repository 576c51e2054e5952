/*
 * Shows one device board in the parallel device list and handles its mouse events. Hovering over
 * an unselected board draws a 1-pixel border and shows its corner GridAdjuster, and leaving hides
 * them again. A press looks up the board's device on the active channel, recolours all sixteen
 * boards so that only this one has the selected colour, and makes the device the channel's active
 * device. A double-click also switches the main window to the real-data page.
 */
using System;
using System.Linq;
using BrariZa.Common;
using BrariZa.Dev;
using BrariZa.JsonModel;
using BrariZa.Ptcl;
using BrariZa.System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BrariZa;
using System.Windows.Media.TextFormatting;
using BrariZa.Model;
using static TeView.View.Bms.Parallel.GridAdjuster;
using TeView.ViewModel.Bms.Parallel;

namespace TeView.View.Bms.Parallel
{
    /// <summary>
    /// DeviceBoard.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceBoard : UserControl
    {
        /// <summary>
        /// Created in the constructor and set as DataContext, so the XAML bindings and these
        /// handlers share the same board state.
        /// </summary>
        private DeviceBoardVm vm = null;

        public DeviceBoard()
        {
            InitializeComponent();
            vm = new DeviceBoardVm();
            this.DataContext = vm;
        }
        private void devPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // A selected board keeps its border and adjuster as they are; only unselected boards
            // react to hover.
            if (vm.Selected)
            {

            }
            else
            {
                pnlBackground.BorderThickness = new Thickness(1);
                gridAdj.Visibility = Visibility.Visible;
            }
        }

        private void devPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (vm.Selected)
            {
                
            }
            else
            {
                pnlBackground.BorderThickness =new Thickness(0);
                gridAdj.Visibility = Visibility.Hidden;
            }
        }

        private void devPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Assumes the board sits directly in a Grid whose parent is a DeviceList; with any
            // other nesting a cast gives null and the later use of deviceList fails.
            Grid grid = this.Parent as Grid;
            DeviceList deviceList = grid.Parent as DeviceList;
            if(SystemContext.ActiveChannel!=null)
            {
                // Formats Id as two upper-case hex digits, for example 10 gives "a", padded to
                // "0A"; a device is found only if its key uses that form.
                string addr = Convert.ToString(vm.Id, 16).PadLeft(2, '0').ToUpper();
                if (SystemContext.ActiveChannel.Devices.ContainsKey(addr))
                {
                    Device dev = SystemContext.ActiveChannel.Devices[addr];
                    ViewModel.Bms.DeviceListVm deviceListVm = deviceList.DataContext as ViewModel.Bms.DeviceListVm;
                    // Resets boards "00" to "0F" to the normal colour before colouring this one.
                    for (int i = 0; i < 16; i++)
                    {
                        string id = i.ToString("X2");
                        DeviceBoardVm dbVm = deviceListVm.GetDeviceBoard(id);
                        dbVm.SelectedColor = "#1CB2FC";
                    }
                    this.vm.SelectedColor = "#f07b16";
                    SystemContext.ActiveChannel.ActiveDevice = dev;
                    // The first press of a double-click has already selected the device, so the
                    // second press (ClickCount 2) opens the real-data page on it.
                    if (e.ClickCount == 2)
                    {
                        MainWindow main = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                        if(main != null)
                        {
                           TeView.ViewModel.Framework.TopToolbarVm topVm= main.topToolBar.DataContext as TeView.ViewModel.Framework.TopToolbarVm;
                            topVm.ChangePage("real_data_view");
                        }
                    }
                    

                }
            }
        }
    }
}
