using System.IO;
using System.Runtime.CompilerServices;
using BrariZa.System;

namespace BrariZa.Tests.Support
{
    static class TestSetup
    {
        /// <summary>
        /// The program loads its config (DataPath among it) before anything touches SystemContext;
        /// tests get a DataPath of their own before the first DataCenter is built.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            if (SystemConfig.Ins().DataPath == null)
            {
                string data = Path.Combine(Path.GetTempPath(), "brariza-tests-" + global::System.Environment.ProcessId);
                Directory.CreateDirectory(data);
                SystemConfig.Ins().DataPath = data;
            }
        }
    }
}
