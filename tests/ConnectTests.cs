/*
 * Drives the connection path end to end: each test builds a channel through Connect, records the
 * bus events for its id with BusEvents, opens it, and asserts on the events, the channel's devices
 * and what SystemContext.DataCenter and its file store keep. The serial tests run against a
 * PackLine whose ProgramEnd is the port the channel opens, and fields set on its pack before Open
 * shape what the program later reads. SystemContext, SystemConfig and PackLine.StoredRows are
 * shared by every test, so counts are taken as differences and modes switched here are put back in
 * finally. Two tests build their own DataCenter or CommunBus instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrariZa.Commun;
using BrariZa.Commun.Channel;
using BrariZa.Commun.Handler.Serial;
using BrariZa.Data;
using BrariZa.Dev;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Tests.Support;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// The footer's connect button against the pack stand-in: channels built as ConnectDeviceVm
    /// builds them, on SystemContext.CommunBus.
    /// </summary>
    public class ConnectTests
    {
        [Fact]
        public void SerialConnectFindsPollsStoresAndCloses()
        {
            using var line = new PackLine();
            var pack = line.Packs.Packs[0];
            // A device id of its own makes the EVBEBEX_BMS_<id>_*.txt pattern below match only
            // this test's file, so Assert.Single holds even with files from other tests in
            // DataPath.
            pack.DeviceId = "5E71A1000001";
            // StoredRows is static and grows across tests, so only the difference from this
            // snapshot is compared later.
            long stored = PackLine.StoredRows;
            var ch = Connect.Serial(line.ProgramEnd);
            // BusEvents is made before Open so that the CHANNEL_OPENED event is among those it
            // records.
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_OPENED));
                Assert.Equal(ChannelStatus.OPEND, ch.Status);
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                Assert.NotNull(dev);
                Assert.Equal("00", dev.Identifier);
                Assert.Equal(pack.DeviceId, dev.DeviceId);
                Assert.Equal(pack.Sn, dev.SN);
                Assert.Equal(pack.SoftVer, dev.SoftVer);

                // A Settings message shows polling has run past the device search; the latest data
                // for "00" is read only after it.
                Assert.NotNull(bus.NextMessage(m => m.Payload is Settings));
                BatteryData data = SystemContext.DataCenter.GetLatest(ch.Id).GetByIdentifier("00");
                Assert.Equal(pack.DeviceId, data.BmsId);
                // PackVolt is the cell millivolts summed and divided by ten in integer arithmetic,
                // e.g. cells 3300 and 3301 give 6601 / 10 = 660.
                Assert.Equal(pack.CellMv.Sum() / 10, data.PackVolt);
                Assert.Equal(string.Join(",", pack.CellMv), data.Volts);
                Assert.Equal("25.00,26.50", data.Temp);
                Assert.Equal(9800, data.DsgCap);
                Assert.Equal(9900, data.ChgCap);

                string[] files = null;
                var end = DateTime.Now.AddSeconds(15);
                // The file appears only once the store writes, so the folder is checked every 200
                // ms for up to 15 seconds.
                while (DateTime.Now < end && (files == null || files.Length == 0))
                {
                    Thread.Sleep(200);
                    files = Directory.GetFiles(SystemConfig.Ins().DataPath, "EVBEBEX_BMS_" + pack.DeviceId + "_*.txt");
                }
                Assert.Single(files);
                string[] rows = File.ReadAllLines(files[0]);
                Assert.StartsWith("DataTime,DevId,Volt(V)", rows[0]);
                Assert.True(rows.Length >= 10);
                // Waits until the counter is ahead of the data rows in the file (header excluded),
                // that is, until some stored rows are still buffered and not yet written.
                Assert.True(SpinWait.SpinUntil(() => PackLine.StoredRows - stored > rows.Length - 1, 5000));

                // Only events after this index count, so the earlier CHANNEL_DEV_ADDED for the
                // same device can't satisfy the wait.
                int before = bus.Events.Count;
                ch.Close();
                // Closing the channel drops its devices with CHANNEL_DEV_LOST and ends with
                // CHANNEL_CLOSED as the last event.
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_LOST, from: before, dev: d => d.Identifier == "00"));
                Assert.Equal(CommunBusStatus.CHANNEL_CLOSED, bus.Events.Last().Status);
                Assert.Empty(ch.Devices);
                // A new connection starts new files; the rows still buffered reach this one.
                SystemContext.DataCenter.GetStore(DataStoreType.FIlE).Flush();
                rows = File.ReadAllLines(files[0]);
                // After the flush the file holds exactly the rows counted since the snapshot: one
                // data row per stored row, plus the header.
                Assert.Equal(PackLine.StoredRows - stored, rows.Length - 1);
                // Columns 5 and 6 hold the capacities scaled by a thousand with three decimals:
                // DsgCap 9800 becomes "9.800" and ChgCap 9900 becomes "9.900".
                Assert.Equal(new[] { "9.800", "9.900" }, rows[^1].Split(',')[5..7]);
            }
            finally
            {
                // Close runs again here so that a failed assert leaves no open channel; on the
                // success path it follows the earlier Close and is expected to raise nothing.
                ch.Close();
            }
        }

        [Fact]
        public void FileStoreWritesEveryThirdPollWithoutASubscriberUntilStoringIsDisabled()
        {
            // A folder with a fresh GUID keeps this store's single file apart from DataPath and
            // from other runs.
            string folder = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                DataCenter dc = new DataCenter();
                dc.AddStore(new FileDataStore(folder));
                // One basic-data message is reused for all sixty polls; only the file rows are
                // counted, not distinct payloads.
                EvbebexMsg bdd = new EvbebexMsg { Identifier = "00", Payload = new BmsData { Volt = 5230, NtcCount = 1, TempStatus = new TempStatus { TempValues = new List<float> { 25f } }, ProtectStatus = new ProtectStatus() } };
                // The echo and the cell voltages are added before the basic data, so the rows that
                // follow have a device id and cell volts to fill in.
                dc.AddData("COM9", new EvbebexMsg { Identifier = "00", Payload = new EchoData { DeviceId = "A1B2C3D4E5F7" } });
                dc.AddData("COM9", new EvbebexMsg { Identifier = "00", Payload = new BmsVoltsData { Volt = new List<int> { 3300, 3301 } } });
                for (int i = 0; i < 30; i++)
                {
                    dc.AddData("COM9", bdd);
                }
                // With storing disabled the next thirty polls still update the latest data, as the
                // PackVolt check shows, but add no rows.
                dc.EnableStore(false);
                for (int i = 0; i < 30; i++)
                {
                    dc.AddData("COM9", bdd);
                }
                Assert.Equal(5230, dc.GetLatest("COM9").GetByIdentifier("00").PackVolt);
                dc.GetStore(DataStoreType.FIlE).Flush();

                string[] rows = File.ReadAllLines(Assert.Single(Directory.GetFiles(folder)));
                // Header plus ten rows: thirty polls written at every third one give 30 / 3 = 10
                // rows.
                Assert.Equal(11, rows.Length);
                Assert.StartsWith("DataTime,DevId,Volt(V)", rows[0]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RemovingTheOtherChannelsClosesThemAndKeepsTheGivenOne()
        {
            // A private bus and DataCenter keep these channels off SystemContext.CommunBus, so
            // other tests' channels are untouched.
            CommunBus bus = new CommunBus(SystemContext.TaskCenter, new DataCenter());
            CommunChannel Add(string port)
            {
                ConnectInfo con = new ConnectInfo { Name = port, Method = port, BaudRate = 9600 };
                // The channel id is the port name plus "_9600", the id the lookups and BusEvents
                // use below.
                CommunChannel ch = new SerialPortChannel(port + "_9600", new SerialPortHandler(con));
                bus.AddChannel(ch);
                return ch;
            }
            CommunChannel keep = Add("COMKEEP");
            Add("COMOTHER");
            var kept = new BusEvents(bus, "COMKEEP_9600");
            var other = new BusEvents(bus, "COMOTHER_9600");

            // The channels were never opened; removal still reports CHANNEL_CLOSED for the dropped
            // one and nothing for the kept one.
            bus.RemoveOtherExcludeChl("COMKEEP_9600");

            Assert.Same(keep, bus.GetChannel("COMKEEP_9600"));
            Assert.Null(bus.GetChannel("COMOTHER_9600"));
            Assert.Empty(kept.Events);
            Assert.Equal(new[] { CommunBusStatus.CHANNEL_CLOSED }, other.Events.Select(e => e.Status));
        }

        [Fact]
        public void UsbCanConnectFindsAndPollsThePack()
        {
            using var line = PackLine.ForControlCan();
            var pack = line.Packs.Packs[0];
            // Firmware up to 2.00 is polled for its settings with 3/0xA1 rather than 0/0xA1.
            pack.SoftVer = 200;
            // Connect.UsbCan takes no port; the pack is reached through the PackLine built for the
            // control CAN.
            var ch = Connect.UsbCan();
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_OPENED));
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                Assert.Equal(pack.DeviceId, dev?.DeviceId);
                // Type1 3 on the Settings reply shows the firmware-version rule in the comment
                // above was applied.
                Assert.NotNull(bus.NextMessage(m => m.Type1 == 3 && m.Payload is Settings));
                BatteryData data = SystemContext.DataCenter.GetLatest(ch.Id).GetByIdentifier("00");
                Assert.Equal(9800, data.DsgCap);
                Assert.Equal(pack.CellMv.Sum() / 10, data.PackVolt);
                Assert.Equal(string.Join(",", pack.CellMv), data.Volts);
            }
            finally
            {
                ch.Close();
            }
            // Checked after Close returns, outside try, so the close event must already be
            // recorded.
            Assert.Equal(CommunBusStatus.CHANNEL_CLOSED, bus.Events.Last().Status);
        }

        [Fact]
        public void MissingSerialPortGivesOpenFailedOnly()
        {
            // A path under the temp folder with a fresh GUID can't exist, so opening it is sure to
            // fail.
            var ch = Connect.Serial(Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid().ToString("N")));
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            ch.Open();
            // Checked right after Open without waiting: the failure is expected to be reported
            // during Open, with no CHANNEL_OPENED before it.
            Assert.Equal(new[] { CommunBusStatus.CHANNEL_OPEN_FAILED }, bus.Events.Select(e => e.Status));
            Assert.Equal(ChannelStatus.CLOSED, ch.Status);
        }

        [Fact]
        public void SilentPackIsLost()
        {
            using var line = new PackLine();
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                Assert.NotNull(dev);
                line.Packs.Packs[0].Powered = false;
                int before = bus.Events.Count;
                // The pause lets replies already on their way arrive first, so none of them
                // refreshes ActiveTime after it is moved back.
                Thread.Sleep(500);
                // Moving ActiveTime back 26 seconds makes the device look long silent without the
                // test waiting that long in real time.
                dev.ActiveTime -= 26 * 1000;
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_LOST, from: before, dev: d => d == dev));
                Assert.False(dev.Connected);
                Assert.Null(ch.ActiveDevice);
            }
            finally
            {
                ch.Close();
            }
        }

        [Fact]
        public void ParallelModeFindsAndPollsEveryPack()
        {
            using var line = new PackLine("00", "01");
            var ch = Connect.Serial(line.ProgramEnd, "115200");
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            // AppMode and TaskCenter.Mode are process-wide; both are switched together here and
            // put back in finally so later tests poll in the default mode.
            SystemConfig.Ins().AppMode = 1;
            SystemContext.TaskCenter.Mode = 1;
            try
            {
                ch.Open();
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_ADDED, dev: d => d.Identifier == "00"));
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_ADDED, dev: d => d.Identifier == "01"));
                Assert.Equal(line.Packs.Pack("01").DeviceId, ch.Devices["01"].DeviceId);
                // Each pack's cell voltages must arrive separately, with up to ten seconds allowed
                // since both packs share one line.
                Assert.NotNull(bus.NextMessage(m => m.Identifier == "00" && m.Payload is BmsVoltsData, 10000));
                Assert.NotNull(bus.NextMessage(m => m.Identifier == "01" && m.Payload is BmsVoltsData, 10000));
                ChannelData data = SystemContext.DataCenter.GetLatest(ch.Id);
                Assert.True(data.GetByIdentifier("00").PackVolt > 0);
                Assert.True(data.GetByIdentifier("01").PackVolt > 0);
            }
            finally
            {
                SystemConfig.Ins().AppMode = 0;
                SystemContext.TaskCenter.Mode = 0;
                ch.Close();
            }
        }
    }
}
