using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BmsDevice;
using BrariZa.Data;
using BrariZa.System;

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

        /// <summary>As above, with ProgramEnd at CONTROLCAN_PORT, where the ControlCAN stand-in opens it.</summary>
        public static PackLine ForControlCan(params string[] ids)
        {
            return new PackLine(Environment.GetEnvironmentVariable("CONTROLCAN_PORT"), ids);
        }

        private PackLine(string programEnd, string[] ids)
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
            lock (typeof(PackLine))
            {
                if (!subscribed)
                {
                    var store = (FileDataStore)SystemContext.DataCenter.GetStore(DataStoreType.FIlE);
                    store.OnStoreChanged += (s, e) => Interlocked.Increment(ref storedRows);
                    subscribed = true;
                }
            }
        }

        static bool subscribed;
        static long storedRows;

        /// <summary>
        /// Rows FileDataStore has stored, counted by an OnStoreChanged subscriber that stays for
        /// the run, as FootViewVm's does in the program (the store calls it unchecked).
        /// </summary>
        public static long StoredRows => Interlocked.Read(ref storedRows);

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
