using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Handler;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Tests.Support;
using BrariZa.Util;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// The product page's firmware update (BurnSoftVm.UpdateByBinFile and its progress handler)
    /// against the pack stand-in's boot loader. Their packs have ids of their own, so the files
    /// they leave under DataPath are theirs.
    /// </summary>
    public class FirmwareTests
    {
        /// <summary>
        /// Writes the bytes to a new temp file with a GUID name; the caller deletes it.
        /// </summary>
        static string WriteFile(byte[] bytes)
        {
            string file = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(file, bytes);
            return file;
        }

        [Fact]
        public void UpdateBurnsTheImageThroughTheBootLoaderAndPollingResumes()
        {
            using var line = new PackLine();
            var pack = line.Packs.Packs[0];
            pack.DeviceId = "F1F2F3F4F5F6";
            byte[] image = new byte[1300];
            // A fixed seed gives the same image on every run.
            new Random(4).NextBytes(image);
            image[100] = 0x0b;
            string file = WriteFile(image);
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            // The page builds its handler when it is created, before the channel opens.
            var progress = new List<UpdateProgressEventArgs>();
            var handler = new SoftUpdateHandler();
            handler.CommunBus = SystemContext.CommunBus;
            handler.Channel = ch;
            // Progress events may come off the test thread, so the list is only touched under its
            // lock.
            handler.UpdateStageHandler += (s, e) =>
            {
                lock (progress)
                {
                    progress.Add(e);
                }
                // On the last progress event the active device is removed and update mode ends, so
                // the pack coming back is added as a new device.
                if (e.Status == 1 && e.Progress == e.TotalBytes)
                {
                    ch.Devices.Remove(ch.ActiveDevice.Identifier);
                    SystemContext.TaskCenter.StopUpdateMode(ch.Id);
                }
            };
            try
            {
                ch.Open();
                Assert.NotNull(bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED));
                // The page is used once the pack shows its data: the echoes sent while looking for it are out.
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData));

                int before = bus.Events.Count;
                // Update mode is started on the channel before StartUpdate.
                SystemContext.TaskCenter.StartUpdateMode(ch.Id);
                handler.BinFile = file;
                handler.StartUpdate();

                // The boot loader appears as a device of type 1 after the start; up to ten seconds
                // are allowed.
                Assert.True(bus.WaitFor(CommunBusStatus.CHANNEL_DEV_ADDED, 10000, before, d => d.DevType == 1));
                int boot = bus.Events.FindIndex(before, x => x.Status == CommunBusStatus.CHANNEL_DEV_ADDED && x.Dev.DevType == 1);
                // Waits for the next added device after the boot loader, which must be the pack
                // back in its own firmware.
                Device again = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED, 15000, boot + 1);
                Assert.NotNull(again);
                Assert.Equal(pack.DevType, again.DevType);
                Assert.Same(again, ch.ActiveDevice);
                Assert.False(pack.BootLoader);
                // The pack holds the decoded file, not the raw bytes written.
                Assert.Equal(HexBinFileUtil.DecryptFile(file), pack.Firmware);

                List<UpdateProgressEventArgs> seen;
                lock (progress)
                {
                    seen = progress.ToList();
                }
                // Every event reports status 1 and the whole 1300-byte image as its total.
                Assert.All(seen, e => Assert.Equal((1, image.Length), (e.Status, e.TotalBytes)));
                // Progress moves in blocks of 512: 512, 1024, then 1300 after a last block of 276;
                // Distinct allows a value to be reported more than once.
                Assert.Equal(new[] { 512, 1024, 1300 }, seen.Select(e => e.Progress).Distinct());
                Assert.Equal(image.Length, seen.Last().Progress);

                // Basic data arriving again shows polling resumed after the update.
                Assert.NotNull(bus.NextMessage(m => m.Payload is BmsData));
            }
            finally
            {
                ch.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void DecryptFileUnpacksAFileMarkedAtByte100()
        {
            byte[] front = new byte[300];
            byte[] back = new byte[250];
            new Random(5).NextBytes(front);
            new Random(6).NextBytes(back);
            // Front starts at byte 105, after the 100 leading bytes, the marker and four header
            // bytes, so it ends at 105 + 300 = 405, stored big-endian in bytes 101 and 102.
            int endIndex = 105 + front.Length;
            int mid = 40;
            // Bytes 103 and 104 hold mid, the count of filler bytes between the two parts, as 0
            // and 40.
            var bytes = new List<byte>(new byte[100]) { 0x0a, (byte)(endIndex >> 8), (byte)endIndex, 0, (byte)mid };
            bytes.AddRange(front);
            bytes.AddRange(Enumerable.Repeat((byte)0xEE, mid));
            bytes.AddRange(back);
            bytes.AddRange(Enumerable.Repeat((byte)0x77, 120));
            string file = WriteFile(bytes.ToArray());
            try
            {
                // The result is front followed by back: the header, the 40 filler bytes and the
                // 120 trailing bytes are all dropped.
                Assert.Equal(front.Concat(back).ToArray(), HexBinFileUtil.DecryptFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UpdateWithoutActiveDeviceRaisesOneFailureAndSendsNothing()
        {
            using var line = new PackLine();
            var pack = line.Packs.Packs[0];
            pack.DeviceId = "F1F2F3F4F5F7";
            // A 600-byte file of zeros is enough here, as nothing is sent.
            string file = WriteFile(new byte[600]);
            var ch = Connect.Serial(line.ProgramEnd);
            var bus = new BusEvents(SystemContext.CommunBus, ch.Id);
            try
            {
                var events = new List<UpdateProgressEventArgs>();
                var handler = new SoftUpdateHandler();
                handler.CommunBus = SystemContext.CommunBus;
                handler.UpdateStageHandler += (s, e) => events.Add(e);
                handler.Channel = ch;
                handler.BinFile = file;
                // The channel is set but not open, so there is no active device and the start
                // fails at once.
                handler.StartUpdate();

                // Exactly one event, with status 0, is raised by the failed start.
                Assert.Equal(0, Assert.Single(events).Status);
                // A command the handler had queued would go out before the first echo request.
                ch.Open();
                Device dev = bus.WaitForDevice(CommunBusStatus.CHANNEL_DEV_ADDED);
                Assert.NotNull(dev);
                Assert.Equal(pack.DevType, dev.DevType);
                Assert.False(pack.BootLoader);
                // Still one event: finding the device after Open does not restart the update.
                Assert.Single(events);

                // A start that fails leaves the handler idle: what the pack sends next is ignored.
                var idle = new SoftUpdateHandler();
                idle.UpdateStageHandler += (s, e) => events.Add(e);
                idle.BinFile = file;
                // This handler has neither bus nor channel, so its start fails too, adding the
                // second event.
                idle.StartUpdate();
                Assert.Equal(0, events[1].Status);
                idle.MessageReceived(ch.Id, bus.NextMessage(m => m.Payload is BmsData));
                // A basic-data message passed in by hand adds no event to the idle handler.
                Assert.Equal(2, events.Count);
            }
            finally
            {
                ch.Close();
                File.Delete(file);
            }
        }
    }
}
