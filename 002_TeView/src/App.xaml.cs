using System;
using System.Windows;
using NLog;
using BrariZa.System;
using TeView.View;

namespace TeView
{
    public partial class App : Application
    {
        private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The config loads before anything touches SystemContext: its stores take DataPath and
        /// GwUrl when first created.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SystemConfig.Ins().LoadConfig();
            SystemContext.SystemLoader.LoadCompleted += SystemLoader_LoadCompleted;
            SystemContext.SystemLoader.Start();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void SystemLoader_LoadCompleted(object sender, EventArgs e)
        {
            logger.Info("auto-login answered, online: " + SystemContext.Online);
        }
    }
}
