/*
 * Points NLog at the TeView.NLog.config copied beside the test binaries, writes three levels from
 * a fresh scratch working directory, and reads back the day's file to check the Info threshold.
 * The file is expected under the working directory's Log folder, so the test swaps the directory
 * first and restores it in finally.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// The NLog configuration that ships beside Teview.exe, run from a folder of its own as the
    /// program runs from its start folder.
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void ShippedConfigWritesInfoAndAboveIntoTodaysFileInTheLogFolder()
        {
            string cwd = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(AppContext.BaseDirectory, "TeView.NLog.config"));
                Logger logger = LogManager.GetLogger("LogTests");
                logger.Debug("debug line");
                logger.Info("info line");
                logger.Error("error line");
                // The file name is the local date as yyyy-MM-dd, looked for under the scratch
                // folder rather than the binaries' folder.
                string text = File.ReadAllText(Path.Combine(dir, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
                Assert.Contains("info line", text);
                Assert.Contains("error line", text);
                Assert.DoesNotContain("debug line", text);
            }
            finally
            {
                // Dropping the configuration lets go of the log file, and the working directory
                // goes back before the recursive delete removes the scratch folder.
                LogManager.Configuration = null;
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }
    }
}
