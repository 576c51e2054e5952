/*
 * Switches the main area between four hosted views using a tag string: setting Content makes
 * exactly one view visible and collapses the other three.
 */
using System.Windows;
using System.Windows.Controls;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Framework
{
    public class MainContentVm : BaseViewModel
    {
        /// <summary>
        /// These are assigned from outside; Content only ever changes their Visibility.
        /// </summary>
        public UserControl DeviceListView { get; set; }
        public UserControl RealDataView { get; set; }
        public UserControl SettingView { get; set; }
        public UserControl ProductView { get; set; }
       
        private string _content = null;

        public MainContentVm()
        {
        }

        /// <summary>
        /// All four views must be assigned before the first set. The tags match the ones
        /// TopToolbarVm.ChangePage uses for tab highlighting.
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                if (_content == "device_list_view")
                {
                    DeviceListView.Visibility = Visibility.Visible;
                    RealDataView.Visibility = Visibility.Collapsed;
                    SettingView.Visibility = Visibility.Collapsed;
                    ProductView.Visibility = Visibility.Collapsed;
                }
                else if (_content == "real_data_view")
                {
                    DeviceListView.Visibility = Visibility.Collapsed;
                    RealDataView.Visibility = Visibility.Visible;
                    SettingView.Visibility = Visibility.Collapsed;
                    ProductView.Visibility = Visibility.Collapsed;
                }
                else if (_content == "setting_view")
                {
                    DeviceListView.Visibility = Visibility.Collapsed;
                    RealDataView.Visibility = Visibility.Collapsed;
                    SettingView.Visibility = Visibility.Visible;
                    ProductView.Visibility = Visibility.Collapsed;
                }
                else if (_content == "program_sn_view")
                {
                    DeviceListView.Visibility = Visibility.Collapsed;
                    RealDataView.Visibility = Visibility.Collapsed;
                    SettingView.Visibility = Visibility.Collapsed;
                    ProductView.Visibility = Visibility.Visible;
                }

                else
                {
                    DeviceListView.Visibility = Visibility.Visible;
                    RealDataView.Visibility = Visibility.Collapsed;
                    SettingView.Visibility = Visibility.Collapsed;
                    ProductView.Visibility = Visibility.Collapsed;
                }
            }
        }

    }
}
