/*
 * Checks the frame codec from both ends: the Frame helper builds frames through EvbebexMsg.Encode
 * and ToBytes, layout tests compare them against hand-built hex, and receiver tests feed them back
 * to EvbebexMsgReceiver, sometimes in pieces. The receiver keeps unfinished bytes between Receive
 * calls, so one instance is reused across reads and returns an empty list until a frame is
 * complete.
 */
using System;
using System.Linq;
using System.Text;
using BrariZa.Ptcl;
using BrariZa.Ptcl.Codec;
using BrariZa.Util;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// Frames built by EvbebexMsg.ToBytes and fed to EvbebexMsgReceiver as the channel feeds it.
    /// </summary>
    public class FrameTests
    {
        /// <summary>
        /// Also used by PayloadTests; a null id is written with an IDLEN of 0 and comes back from
        /// the receiver as "00", as the two-frame test shows.
        /// </summary>
        internal static byte[] Frame(int t1, int t2, string id, params byte[] payload)
        {
            EvbebexMsg msg = EvbebexMsg.Encode(t1, t2, 13, new BytesPayload(payload));
            msg.Identifier = id;
            return msg.ToBytes(200);
        }

        [Fact]
        public void Crc16ModbusGivesTheStandardCheckValue()
        {
            Assert.Equal(0x4B37, CRC16Util.getCrc16Modbus(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void ToBytesLaysOutTheEchoRequest()
        {
            byte[] frame = Frame(0, 0x0A, null, 100, 0, 50);
            // The CRC covers everything between the DD start byte and the trailer: 0D, the two
            // types, a one-byte LEN of 4 (IDLEN plus three payload bytes), IDLEN 0 for the null
            // id, then the payload 100, 0, 50.
            int crc = CRC16Util.getCrc16Modbus(Convert.FromHexString("0D000A0400640032"));
            Assert.Equal("DD0D000A0400640032" + crc.ToString("X4") + "77", Convert.ToHexString(frame));
        }

        [Fact]
        public void ToBytesGivesTheFirmwareFrameATwoByteLength()
        {
            byte[] payload = Enumerable.Range(0, 260).Select(i => (byte)i).ToArray();
            byte[] frame = Frame(0, 0xFF, "0A", payload);
            // 271 = 8 header bytes + 260 payload bytes + 2 CRC bytes + the 0x77 end byte.
            Assert.Equal(271, frame.Length);
            // LEN = 1 + IDLEN + payload = 262, high byte first; IDLEN and the id follow.
            Assert.Equal(new byte[] { 0xDD, 0x0D, 0x00, 0xFF, 0x01, 0x06, 0x01, 0x0A }, frame.Take(8).ToArray());
            Assert.Equal(payload, frame.Skip(8).Take(260).ToArray());
            // The 267 bytes after DD run to the end of the payload, and the CRC follows them high
            // byte first.
            int crc = CRC16Util.getCrc16Modbus(frame.Skip(1).Take(267).ToArray());
            Assert.Equal(new byte[] { (byte)(crc >> 8), (byte)crc, 0x77 }, frame.Skip(268).ToArray());
        }

        [Fact]
        public void ReceiverJoinsAFrameSplitAcrossReads()
        {
            byte[] frame = Frame(0, 0x00, "0A", 0, 0xA0, 1, 3);
            EvbebexMsgReceiver recv = new EvbebexMsgReceiver();
            // Noise before the start byte, then a cut inside the header and one inside the payload.
            Assert.Empty(recv.Receive(new byte[] { 0x01, 0x02 }.Concat(frame.Take(3)).ToArray()));
            // After this read the buffer holds the header and one payload byte, still short of the
            // declared length, so nothing comes out yet.
            Assert.Empty(recv.Receive(frame.Skip(3).Take(5).ToArray()));
            EvbebexMsg msg = Assert.Single(recv.Receive(frame.Skip(8).ToArray()));
            Assert.Equal("0A", msg.Identifier);
            Response resp = Assert.IsType<Response>(msg.Payload);
            // The Response is read from the payload bytes 0, 0xA0, 1, 3: CmdType1, CmdType2 and
            // Result take the first three, and RespData holds what is left.
            Assert.Equal((0, 0xA0, 1), (resp.CmdType1, resp.CmdType2, resp.Result));
            Assert.Equal(new byte[] { 3 }, resp.RespData);
        }

        [Fact]
        public void ReceiverSplitsTwoFramesInOneRead()
        {
            byte[] first = Frame(0, 0x00, null, 0, 0x03, 1);
            byte[] second = Frame(0, 0x00, "0B", 0, 0xA0, 1, 2);
            // Both frames come in one buffer, so the receiver must use the first frame's length to
            // find where the second starts.
            var msgs = new EvbebexMsgReceiver().Receive(first.Concat(second).ToArray());
            Assert.Equal(2, msgs.Count);
            Assert.Equal("00", msgs[0].Identifier);
            Assert.Equal(3, Assert.IsType<Response>(msgs[0].Payload).CmdType2);
            Assert.Equal("0B", msgs[1].Identifier);
            Assert.Equal(new byte[] { 2 }, Assert.IsType<Response>(msgs[1].Payload).RespData);
        }

        [Fact]
        public void ReceiverDropsAFrameWithABadCrcAndReadsTheNext()
        {
            byte[] bad = Frame(0, 0x00, null, 0, 0x01, 1);
            // Flips the CRC's low byte, which sits just before the 0x77 end byte.
            bad[bad.Length - 2] ^= 0xFF;
            EvbebexMsgReceiver recv = new EvbebexMsgReceiver();
            Assert.Empty(recv.Receive(bad));
            // A good frame on the same receiver still decodes, so the rejected bytes were not left
            // blocking the buffer.
            EvbebexMsg msg = Assert.Single(recv.Receive(Frame(0, 0x00, null, 0, 0x05, 1)));
            Assert.Equal(5, Assert.IsType<Response>(msg.Payload).CmdType2);
        }
    }
}
