/*
 * Decodes device answers through the same frame path the channel uses, and encodes single settings
 * for writing. Receive wraps a hex string, with its spaces stripped, as the payload of a frame
 * with id 0A, runs it through a new receiver and insists on exactly one message. The two command
 * types passed in decide which payload type comes back.
 */
using System;
using System.Linq;
using BrariZa.Ptcl;
using BrariZa.Ptcl.Codec;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// Device answers laid out as PLAN.md's protocol says, decoded through the receiver as the
    /// channel does, and settings encoded as the settings pages send them.
    /// </summary>
    public class PayloadTests
    {
        static Payload Receive(int t1, int t2, string hex)
        {
            byte[] frame = FrameTests.Frame(t1, t2, "0A", Convert.FromHexString(hex.Replace(" ", "")));
            EvbebexMsg msg = Assert.Single(new EvbebexMsgReceiver().Receive(frame));
            return msg.Payload;
        }

        [Fact]
        public void EchoDecodesTheDeviceIdentity()
        {
            EchoData echo = Assert.IsType<EchoData>(Receive(0, 0x0B,
                "0010 00C9 3065 112233445566 00000025 00000001 00000002 00000003 0123456789ABCDEF 01C502 5A 00"));
            // SoftDate is text with no zero padding, so the fifth of March comes out as 2024-3-5.
            Assert.Equal((16, 201, "2024-3-5"), (echo.DevType, echo.SoftVer, echo.SoftDate));
            Assert.Equal(("112233445566", "0123456789ABCDEF"), (echo.DeviceId, echo.Sn));
            Assert.Equal((0x25, 1, 2, 3), (echo.Cid0, echo.Cid1, echo.Cid2, echo.Cid3));
            Assert.Equal(0x5A, echo.DialCode);
            // Byte 36 and the top two bits of byte 37 give the protocol, the rest the version.
            Assert.Equal((7, 0x502), (echo.Ptcl, echo.PtclVer));
        }

        [Fact]
        public void BasicDataDecodesValuesFlagsAndTemperatures()
        {
            BmsData bd = Assert.IsType<BmsData>(Receive(3, 0x31,
                "1472 04D2 01F4 2166 000C 10 8001 0001 8001 09 03 0BA5 0AAB 0A47 0007 0003 0201 1230"));
            // Electric and ResCap come out ten times their raw words (0x04D2 = 1234 gives 12340,
            // 0x01F4 = 500 gives 5000), while Volt and Soc keep theirs (0x1472 = 5234, 0x2166 =
            // 8550).
            Assert.Equal((5234, 12340, 5000, 8550, 12, 16), (bd.Volt, bd.Electric, bd.ResCap, bd.Soc, bd.LoopCount, bd.BunchCount));
            Assert.Equal(new[] { 0, 15, 16 }, Enumerable.Range(0, 32).Where(i => bd.BalanceStatus[i] == 1));
            // The balance words 8001 and 0001 join with the second as the high half: 0x0001 << 16
            // | 0x8001 = 0x18001, which sets cells 0, 15 and 16.
            Assert.Equal(0x18001, bd.BalanceRaw);
            Assert.True(bd.ProtectStatus.DxVolt && bd.ProtectStatus.OV && !bd.ProtectStatus.SCD && !bd.ProtectStatus.OCD);
            Assert.Equal((true, false, 2), (bd.ChgMos, bd.DsgMos, bd.RunStatus));
            Assert.Equal(3, bd.NtcCount);
            // Temperatures follow (raw - 2731) / 10: 0x0BA5 = 2981 gives 25, 0x0AAB = 2731 gives
            // 0, 0x0A47 = 2631 gives -10.
            Assert.Equal(new[] { 25f, 0f, -10f }, bd.TempStatus.TempValues);
            Assert.Equal((7, 3), (bd.ProtectCount, bd.RestartCount));
            Assert.True(bd.TempStatus.InvalidSensor && bd.TempStatus.CellDsgOT && !bd.TempStatus.EnvChgUT && !bd.TempStatus.CellChgOT);
            Assert.Equal(new[] { 1, 2, 3 }, bd.TempStatus.TempNo);
        }

        [Fact]
        public void CellVoltsReadTwoBytesPerCell()
        {
            BmsVoltsData volts = Assert.IsType<BmsVoltsData>(Receive(3, 0x41, "0008 0CE4 0CE5 0CE3 0CEE"));
            // The four two-byte words after the leading 0008 become the cell values, for example
            // 0x0CE4 = 3300.
            Assert.Equal(new[] { 3300, 3301, 3299, 3310 }, volts.Volt);
        }

        [Fact]
        public void SettingsDecodeEachSizeAndTheSerialNumber()
        {
            Settings sets = Assert.IsType<Settings>(Receive(3, 0xA2,
                "005A 02 FFF6 0007 08 0123456789ABCDEF 0029 01 03 0055 04 000186A0"));
            // Each entry is a two-byte code, a one-byte length and that many value bytes: 005A 02
            // FFF6 is code 90, read signed as -10; code 7's eight bytes come back as hex text;
            // 0x000186A0 = 100000.
            Assert.Equal(4, sets.ToList().Count);
            Assert.Equal(("-10", 2), (sets.Get(90).Value, sets.Get(90).Length));
            Assert.Equal(("0123456789ABCDEF", 8), (sets.Get(7).Value, sets.Get(7).Length));
            Assert.Equal(("3", 1), (sets.Get(41).Value, sets.Get(41).Length));
            Assert.Equal(("100000", 4), (sets.Get(85).Value, sets.Get(85).Length));
        }

        [Theory]
        [InlineData(25, "5000", 2, 200, "0019021388")]
        [InlineData(41, "3", 1, 199, "290103")]
        [InlineData(85, "100000", 4, 200, "005504000186A0")]
        [InlineData(2, "0102030405AB", 6, 200, "0002060102030405AB")]
        [InlineData(140, "A1B", 3, 200, "008C03413142")]
        [InlineData(-1, "1", 2, 200, "")]
        public void SettingToBytesWritesCodeLengthAndValue(int code, string value, int length, int softVer, string hex)
        {
            // Code 25 with 5000 gives 0019 02 1388; with softVer 199, code 41 is written in one
            // byte (29) where the rows at 200 use two; code 2's hex text is copied as bytes, code
            // 140's value is written as ASCII 41 31 42, and code -1 yields an empty array.
            Assert.Equal(hex, Convert.ToHexString(new Setting(code, value, length).ToBytes(13, softVer)));
        }
    }
}
