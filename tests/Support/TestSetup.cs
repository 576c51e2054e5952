using System.IO;
using System.Runtime.CompilerServices;
using BrariZa.System;

namespace BrariZa.Tests.Support
{
    static class TestSetup
    {
        /// <summary>
        /// The program loads its config (DataPath and GwUrl among it) before anything touches
        /// SystemContext; tests get a DataPath of their own and a gateway on this machine before
        /// the first DataCenter is built.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            SystemConfig.Ins().GwUrl = "http://127.0.0.1";
            SystemConfig.Ins().SoftUrl = "http://127.0.0.1/download/";
            if (SystemConfig.Ins().DataPath == null)
            {
                string data = Path.Combine(Path.GetTempPath(), "brariza-tests-" + global::System.Environment.ProcessId);
                Directory.CreateDirectory(data);
                SystemConfig.Ins().DataPath = data;
            }
        }
    }
}
