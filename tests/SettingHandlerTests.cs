/*
 * Drives SettingHandler's export and import over the shared bus against the PackLine's pack,
 * checking both the saved file and the progress events. The constructor collects events under a
 * lock and pulses waiters, WaitDone blocks until an event with Progress 1.0 arrives, and Export
 * clears the list, runs an export and loads the saved file. Open has to run before Export, because
 * Export posts on the channel that Open stores, and Dispose closes whatever Open created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BmsDevice;
using BrariZa.Commun;
using BrariZa.Handler;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Tests.Support;
using BrariZa.Util;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// SettingHandler's export to and import from a file, on SystemContext.CommunBus against the
    /// pack stand-in while the channel's own polling runs.
    /// </summary>
    public class SettingHandlerTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N"));
        readonly List<SettingProgressEventArgs> progress = new List<SettingProgressEventArgs>();
        readonly SettingHandler handler = new SettingHandler { CommunBus = SystemContext.CommunBus };
        PackLine line;
        CommunChannel channel;

        public SettingHandlerTests()
        {
            Directory.CreateDirectory(folder);
            handler.SettingProgressHandler += (s, e) =>
            {
                lock (progress)
                {
                    progress.Add(e);
                    // PulseAll wakes WaitDone at once instead of leaving it to its 200 ms recheck.
                    Monitor.PulseAll(progress);
                }
            };
        }

        Pack Open()
        {
            line = new PackLine();
            channel = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, channel.Id);
            channel.Open();
            Assert.NotNull(bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED));
            // Tests compare against this first pack's stored setting bytes.
            return line.Packs.Packs[0];
        }

        /// <summary>Waits for the event at Progress 1.0 and returns the events raised so far.</summary>
        List<SettingProgressEventArgs> WaitDone()
        {
            // With no completion event the wait ends after 15 seconds, and the caller's assertions
            // then fail on what did arrive.
            DateTime end = DateTime.Now.AddSeconds(15);
            lock (progress)
            {
                while (!progress.Any(e => e.Progress == 1.0f) && DateTime.Now < end)
                {
                    // Wait releases the lock so events can be added, and returns after 200 ms at
                    // the latest so the deadline is checked again.
                    Monitor.Wait(progress, 200);
                }
                // Returns a copy, so the caller can enumerate it while more events arrive.
                return progress.ToList();
            }
        }

        IDictionary<int, Setting> Export(string name, EvbebexMsg stray = null)
        {
            lock (progress)
            {
                // Drops events from any earlier operation, so the single-completion check covers
                // this export only.
                progress.Clear();
            }
            string file = Path.Combine(folder, name);
            handler.ExportSettings(file);
            if (stray != null)
            {
                // Injected after the export has begun, as if the channel had received it, to check
                // that the handler does not count it as a batch answer.
                SystemContext.CommunBus.MessageReceived(channel.Id, stray);
            }
            var events = WaitDone();
            Assert.Equal(1.0f, events.Last().Progress);
            Assert.Single(events, e => e.Progress == 1.0f);
            // OpType 1 marks an export; the import test expects 2.
            Assert.Equal(1, events.Last().OpType);
            return SettingUtil.LoadSettings(file);
        }

        static string PackValue(Pack pack, int code)
        {
            long value = 0;
            foreach (byte b in pack.Settings[code])
            {
                // Folds the bytes high first: { 0x13, 0x88 } gives 0x1388 = 5000.
                value = value << 8 | b;
            }
            return value.ToString();
        }

        [Fact]
        public void ExportSavesThePacksValuesForAll51Codes()
        {
            Pack pack = Open();
            // The answer to the polling's settings read lands before the first batch's answer.
            var poll = new Settings();
            poll.Add(new Setting(25, PackValue(pack, 25), 2));
            EvbebexMsg stray = EvbebexMsg.Encode(0, 0xA2, 13, poll);
            stray.Identifier = "00";
            var saved = Export("export.json", stray);

            Assert.Equal(51, saved.Count);
            Assert.All(saved, s => Assert.Equal(PackValue(pack, s.Key), s.Value.Value));
            // Progress moves 15 codes at a time, 15/51, 30/51 and 45/51, then reaches 1 with the
            // last six; the stray message adds no step.
            Assert.Equal(new[] { 15f / 51, 30f / 51, 45f / 51, 1f }, progress.Select(e => e.Progress));
        }

        [Fact]
        public void ImportWritesTheChangedValuesOnly()
        {
            Pack pack = Open();
            // Read before the import, to show afterwards that code 21 is left untouched.
            string before21 = PackValue(pack, 21);
            string file = Path.Combine(folder, "import.json");
            var changed = new Dictionary<int, Setting>
            {
                { 120, new Setting(120, "90000", 4) },
                { 57, new Setting(57, "3550", 2) },
                { 126, new Setting(126, "5", 4) },
                // Not among the codes the handler reads, so not written.
                { 21, new Setting(21, "8", 2) }
            };
            SettingUtil.Save(changed, file);

            handler.ImportSettings(file);
            var events = WaitDone();
            Assert.Single(events, e => e.Progress == 1.0f);
            Assert.Equal(2, events.Last().OpType);

            // Reads the values back through a second export, which also resets the progress list.
            var read = Export("readback.json");
            Assert.Equal("90000", read[120].Value);
            Assert.Equal("3550", read[57].Value);
            Assert.Equal("5", read[126].Value);
            // Checked on the pack itself, since the export does not bring back code 21.
            Assert.Equal(before21, PackValue(pack, 21));
        }

        [Fact]
        public void MissingImportFileRaisesOneEvent()
        {
            // No channel is opened here, and the assertion does not wait, so the event has to be
            // raised before ImportSettings returns.
            handler.ImportSettings(Path.Combine(folder, "missing.json"));

            var e = Assert.Single(progress);
            Assert.Equal(1.0f, e.Progress);
            Assert.Equal("导入文件无效!", e.Message);
        }

        public void Dispose()
        {
            // Null-conditional because the missing-file test never calls Open.
            channel?.Close();
            line?.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
