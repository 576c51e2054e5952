using System;
using System.IO;
using System.Linq;
using System.Threading;
using BrariZa.Commun;
using BrariZa.Commun.Channel;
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
            var fileStore = (FileDataStore)SystemContext.DataCenter.GetStore(DataStoreType.FIlE);
            long stored = 0;
            FileDataStore.StoreChangedHandler counter = (s, e) => Interlocked.Increment(ref stored);
            fileStore.OnStoreChanged += counter;
            try
            {
                var ch = Connect.Serial(line.ProgramEnd);
                var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
                ch.Open();

                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_OPENED));
                Assert.Equal(ChannelStatus.OPEND, ch.Status);
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                Assert.NotNull(dev);
                Assert.Equal("00", dev.Identifier);
                Assert.Equal(pack.DeviceId, dev.DeviceId);
                Assert.Equal(pack.Sn, dev.SN);
                Assert.Equal(pack.SoftVer, dev.SoftVer);

                Assert.NotNull(bus.NextMessage(m => m.Payload is Settings));
                BatteryData data = SystemContext.DataCenter.GetLatest(ch.Id).GetByIdentifier("00");
                Assert.Equal(pack.DeviceId, data.BmsId);
                Assert.Equal(pack.CellMv.Sum() / 10, data.PackVolt);
                Assert.Equal(string.Join(",", pack.CellMv), data.Volts);
                Assert.Equal("25.00,26.50", data.Temp);
                Assert.Equal(9800, data.DsgCap);
                Assert.Equal(9900, data.ChgCap);

                string[] files = null;
                var end = DateTime.Now.AddSeconds(15);
                while (DateTime.Now < end && (files == null || files.Length == 0))
                {
                    Thread.Sleep(200);
                    files = Directory.GetFiles(SystemConfig.Ins().DataPath, "EVBEBEX_BMS_" + pack.DeviceId + "_*.txt");
                }
                Assert.Single(files);
                string[] rows = File.ReadAllLines(files[0]);
                Assert.StartsWith("DataTime,DevId,Volt(V)", rows[0]);
                Assert.True(rows.Length >= 10);
                Assert.True(Interlocked.Read(ref stored) >= 9);

                int before = bus.Events.Count;
                ch.Close();
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_LOST, from: before, dev: d => d.Identifier == "00"));
                Assert.Equal(CommunBusStatus.CHANNEL_CLOSED, bus.Events.Last().Status);
                Assert.Empty(ch.Devices);
            }
            finally
            {
                fileStore.OnStoreChanged -= counter;
            }
        }
    }
}
