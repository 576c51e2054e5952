/*
 * Runs a BmsDataOutputHandler against live polling on a serial channel and checks the text file it
 * writes. ActiveDeviceFeed, registered on the shared SystemContext.CommunBus, hands each message
 * from the active device to the recorder by setting its Msg, and the recorder's progress event
 * reports how many rows it has written. The shared SystemConfig data path is pointed at a scratch
 * folder and restored afterwards, since the singleton outlives this test.
 */
using System;
using System.IO;
using System.Threading;
using BrariZa.Commun;
using BrariZa.Handler;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Tests.Support;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// The footer's record toggle: a BmsDataOutputHandler fed the active device's messages, as
    /// FootViewVm.DataReceived feeds it.
    /// </summary>
    public class RecordTests
    {
        sealed class ActiveDeviceFeed : CommunBusListener
        {
            /// <summary>
            /// While this is null, messages are dropped and nothing is recorded.
            /// </summary>
            public BmsDataOutputHandler Recorder;

            public void CommunBusChanged(CommunBusStatus busStatus, string channel, Dev.Device dev)
            {
            }

            public void MessageReceived(string channel, EvbebexMsg msg)
            {
                var dev = SystemContext.ActiveChannel?.ActiveDevice;
                // Messages from any other device on the channel are ignored, so only one device's
                // data reaches the file.
                if (dev != null && dev.Identifier == msg.Identifier && Recorder != null)
                {
                    Recorder.Msg = msg;
                }
            }
        }

        [Fact]
        public void RecorderWritesOneRowPerNewPollInVoltsAmpsAndAh()
        {
            string dataPath = SystemConfig.Ins().DataPath;
            string folder = Path.Combine(Path.GetTempPath(), "record-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using var line = new PackLine();
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            var feed = new ActiveDeviceFeed();
            SystemContext.CommunBus.AddCommunBusListener(feed);
            try
            {
                ch.Open();
                // Waiting for a device and then a Settings answer means polling is under way
                // before recording begins.
                Assert.NotNull(bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED));
                Assert.NotNull(bus.NextMessage(m => m.Payload is Settings));
                // Set before the recorder is created and started, because its file is expected in
                // this folder.
                SystemConfig.Ins().DataPath = folder;
                var recorder = new BmsDataOutputHandler();
                int rows = 0;
                // e.Total is the running row count, so the last value seen is the total.
                recorder.OutputProgressHandler += (s, e) => rows = e.Total;
                feed.Recorder = recorder;
                var watch = global::System.Diagnostics.Stopwatch.StartNew();
                recorder.Start(0.2);
                // A later Settings answer shows that polling went on after Start, and the sleep
                // lets more data arrive before Stop.
                Assert.NotNull(bus.NextMessage(m => m.Payload is Settings, 10000));
                Thread.Sleep(1500);
                recorder.Stop();
                feed.Recorder = null;

                string[] lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(folder, "*Evbebex_Bms_*.txt")));
                Assert.StartsWith("Time,NO,DevId,Volt(V),Current(A)", lines[0]);
                // Polling brings new basic data about once a second: ticks in between write nothing.
                Assert.InRange(rows, 1, (int)watch.Elapsed.TotalSeconds + 1);
                // One header line plus one line per reported row.
                Assert.Equal(rows + 1, lines.Length);
                string[] row = lines[^1].Split(',');
                // NO counts from zero, so the last row carries rows - 1; the other fields are the
                // pack's values in volts, amps and Ah with fixed decimals.
                Assert.Equal(new[] { (rows - 1).ToString(), "00", "52.81", "1.50", "80.00", "9.800", "9.900", "25.0", "26.5" }, row[1..10]);
            }
            finally
            {
                // Cleared again in case an assertion failed before the recorder was detached.
                feed.Recorder = null;
                SystemConfig.Ins().DataPath = dataPath;
                ch.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
