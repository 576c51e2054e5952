/*
 * Gives the control a new BaseDataVm, and when a text block is left-clicked it opens the folder at
 * SystemConfig.Ins().DataPath through Process.Start.
 */
namespace TeView.View.Bms.Real
{
    using NLog;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BrariZa.System;
    using TeView.ViewModel.Bms.Real;

    /// <summary>
    /// BaseDataView.xaml 的交互逻辑
    /// </summary>
    public partial class BaseDataView : UserControl
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        public BaseDataView()
        {
            this.InitializeComponent();

            this.DataContext = new BaseDataVm();

        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The path is handed to the shell; any failure, such as a missing folder, is
                // caught below and only logged with its message.
                System.Diagnostics.Process.Start(SystemConfig.Ins().DataPath);
            }
            catch (Exception exception)
            {
                logger.Error("无法打开文件夹: " + exception.Message);
            }
        }
    }
}
