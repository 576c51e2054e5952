using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BmsDevice;

namespace BrariZa.Tests.Support
{
    /// <summary>
    /// A socat pty pair with the pack stand-in answering on one end. The library opens
    /// ProgramEnd, as a serial port, or through the ControlCAN stand-in when ProgramEnd is the
    /// CONTROLCAN_PORT path. Dispose stops the packs and socat.
    /// </summary>
    public sealed class PackLine : IDisposable
    {
        readonly Process socat;
        readonly string folder;

        /// <summary>Packs with these ids (none: one pack answering id-less requests); ProgramEnd in a temp folder.</summary>
        public PackLine(params string[] ids) : this(null, ids)
        {
        }

        /// <summary>As above, with the program's end linked at programEnd (e.g. CONTROLCAN_PORT).</summary>
        public PackLine(string programEnd, params string[] ids)
        {
            folder = Path.Combine(Path.GetTempPath(), "packline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ProgramEnd = programEnd ?? Path.Combine(folder, "program");
            File.Delete(ProgramEnd);
            string packEnd = Path.Combine(folder, "packs");
            var info = new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + ProgramEnd + " pty,raw,echo=0,link=" + packEnd)
            {
                RedirectStandardError = true,
                UseShellExecute = false
            };
            var started = new ManualResetEventSlim();
            socat = new Process { StartInfo = info };
            socat.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Contains("starting data transfer loop"))
                {
                    started.Set();
                }
            };
            socat.Start();
            socat.BeginErrorReadLine();
            if (!started.Wait(5000))
            {
                Dispose();
                throw new InvalidOperationException("socat did not start");
            }
            Packs = new PackPort(packEnd, ids);
        }

        public string ProgramEnd { get; }

        public PackPort Packs { get; private set; }

        public void Dispose()
        {
            Packs?.Dispose();
            if (!socat.HasExited)
            {
                socat.Kill();
                socat.WaitForExit(2000);
            }
            socat.Dispose();
            if (ProgramEnd != null && !ProgramEnd.StartsWith(folder))
            {
                File.Delete(ProgramEnd);
            }
            Directory.Delete(folder, true);
        }
    }
}
