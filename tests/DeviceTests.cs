using System.Linq;
using System.Threading;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Tests.Support;
using Xunit;
using ZenviRix.Ptcl;

namespace BrariZa.Tests
{
    /// <summary>
    /// Commands and settings sent as the footer, settings pages and SN page send them
    /// (SendMsgToActiveDevice), to a pack found over serial.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// These are the codes ReadSettings asks for; the reply is expected to hold exactly these
        /// codes, in any order.
        /// </summary>
        static readonly short[] CellSettingCodes = { 21, 22, 23, 43, 120, 65, 69, 57, 58, 59, 60, 64, 70, 68, 71, 50, 51, 52, 53, 56 };

        /// <summary>
        /// Sends the read request (0/0xA1 with the codes) to the active device and returns the
        /// first Settings message holding the first requested code, so a Settings reply lacking it
        /// is skipped; gives null if none arrives.
        /// </summary>
        static Settings ReadSettings(BusEvents bus, short[] codes)
        {
            SettingCodes request = new SettingCodes();
            request.AddCodes(codes);
            ViewSend.ToActiveDevice(0, 0xA1, request);
            return (Settings)bus.NextMessage(m => m.Payload is Settings s && s.Get(codes[0]) != null)?.Payload;
        }

        static BmsData NextBasicData(BusEvents bus)
        {
            return (BmsData)bus.NextMessage(m => m.Payload is BmsData)?.Payload;
        }

        [Fact]
        public void FooterCommandsSwitchMosRestartAndPowerDown()
        {
            using var line = new PackLine();
            var pack = line.Packs.Packs[0];
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                // Charge MOS is on before any command is sent.
                Assert.True(NextBasicData(bus).ChgMos);

                // The four switch commands are checked through the MOS flags in later basic data:
                // per these asserts 7 turns charge off, 9 discharge off, 6 charge back on and 8
                // discharge back on.
                ViewSend.ToActiveDevice(3, 7, null);
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData d && !d.ChgMos && d.DsgMos));
                ViewSend.ToActiveDevice(3, 9, null);
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData d && !d.ChgMos && !d.DsgMos));
                ViewSend.ToActiveDevice(3, 6, null);
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData d && d.ChgMos && !d.DsgMos));
                ViewSend.ToActiveDevice(3, 8, null);
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData d && d.ChgMos && d.DsgMos));

                int before = bus.Events.Count;
                // A restart drops the device and then makes the same Device object active again,
                // still connected, with the pack counting one restart.
                ViewSend.ToActiveDevice(0, 1, null);
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_LOST, from: before, dev: d => d == dev));
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_ACTIVE_CHANGED, from: before, dev: d => d == dev));
                Assert.True(dev.Connected);
                Assert.Equal(1, pack.RestartCount);
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData d && d.RestartCount == 1));

                before = bus.Events.Count;
                // Tasks are stopped and the active channel cleared before the power-down is sent,
                // and the channel is closed by hand after a 500 ms pause.
                SystemContext.TaskCenter.StopAllTask();
                SystemContext.ActiveChannel.Clear();
                ViewSend.ToActiveDevice(0, 5, new BytesPayload(new byte[] { 1 }));
                Thread.Sleep(500);
                SystemContext.ActiveChannel.Close();
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_LOST, from: before, dev: d => d == dev));
                Assert.Equal(CommunBusStatus.CHANNEL_CLOSED, bus.Events.Last().Status);
                Assert.False(pack.Powered);
            }
            finally
            {
                ch.Close();
            }
        }

        [Fact]
        public void SettingsReadAndWriteAsTheSettingsPagesSendThem()
        {
            using var line = new PackLine();
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Assert.NotNull(bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED));
                Settings read = ReadSettings(bus, CellSettingCodes);
                // Codes are compared sorted, so the reply's order doesn't matter.
                Assert.Equal(CellSettingCodes.OrderBy(c => c), read.ToList().Select(s => (short)s.Code).OrderBy(c => c));
                Assert.Equal("100000", read.Get(23).Value);
                Assert.Equal("3600", read.Get(57).Value);

                Settings changed = new Settings();
                // The Setting objects from the read are reused with new values, so each keeps its
                // code.
                Setting cap = read.Get(23);
                cap.Value = "120000";
                changed.Add(cap);
                Setting ov = read.Get(57);
                ov.Value = "3650";
                changed.Add(ov);
                ViewSend.ToActiveDevice(0, 0xA0, changed);
                var rsp = (Response)bus.NextMessage(m => m.Payload is Response r && r.CmdType2 == 0xA0)?.Payload;
                Assert.Equal(0, rsp.CmdType1);
                Assert.Equal(1, rsp.Result);
                // The write is answered with a Response whose CmdType2 is 0xA0 and whose Result is
                // 1.
                Assert.Equal(2, rsp.RespData[0]);

                read = ReadSettings(bus, CellSettingCodes);
                Assert.Equal("120000", read.Get(23).Value);
                Assert.Equal("3650", read.Get(57).Value);
                // Code 58 was not in the write and keeps its value, so only the sent settings
                // change.
                Assert.Equal("2800", read.Get(58).Value);
            }
            finally
            {
                ch.Close();
            }
        }

        [Fact]
        public void SnWriteAsGrantSnSendsIt()
        {
            using var line = new PackLine();
            var pack = line.Packs.Packs[0];
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                ch.Open();
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                // The license takes its device id and type from the device just found; only the SN
                // is new.
                License license = new License { DeviceId = dev.DeviceId, Sn = "1234567890ABCDEF", DeviceType = dev.DevType };
                ViewSend.ToActiveDevice(0, 3, new BytesPayload(PayloadCodec.EncodeSnData(license, 300)));
                var rsp = (Response)bus.NextMessage(m => m.Payload is Response r && r.CmdType1 == 0 && r.CmdType2 == 3)?.Payload;
                Assert.Equal(1, rsp.Result);

                // The next EchoData must carry the written SN, and the active device's SN must
                // follow it.
                SystemContext.CommunBus.Send(ch.Id, 0, 10, 13, null, 0);
                var echo = (EchoData)bus.NextMessage(m => m.Payload is EchoData)?.Payload;
                Assert.Equal("1234567890ABCDEF", echo.Sn);
                Assert.Equal("1234567890ABCDEF", SystemContext.ActiveChannel.ActiveDevice.SN);
                Assert.Equal(dev.DeviceId, echo.DeviceId);
            }
            finally
            {
                ch.Close();
            }
        }
    }
}
