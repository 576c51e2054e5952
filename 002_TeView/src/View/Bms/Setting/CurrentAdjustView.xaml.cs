/*
 * Keeps its CurrentAdjustVm in a field so the radio-button click handler can call UpdateAdSelect
 * on the same instance that serves as the DataContext.
 */
namespace TeView.View.Bms.Setting
{
    using System.Windows;
    using System.Windows.Controls;
    using TeView.ViewModel.Bms.Setting;

    /// <summary>
    /// CurrentAdjustView.xaml 的交互逻辑
    /// </summary>
    public partial class CurrentAdjustView : UserControl
    {
        CurrentAdjustVm currentAdjustVm = null;

        public CurrentAdjustView()
        {
            this.InitializeComponent();

            currentAdjustVm = new CurrentAdjustVm();

            this.DataContext = currentAdjustVm;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs on every click of a wired radio button.
            currentAdjustVm.UpdateAdSelect();
        }
    }
}
