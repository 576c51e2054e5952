/*
 * Message model shared by the decoder and the encoder. Encode only copies its arguments into a new
 * instance. ToBytes builds the frame: 0xDD, 0x0D, Type1, Type2, a length, the id length, the id
 * bytes, the payload, a big-endian CRC-16/Modbus and 0x77. The version byte is always 0x0D, while
 * Version is passed to Payload.ToBytes together with softVer.
 */
using System;
using BrariZa.Util;
namespace BrariZa.Ptcl
{
    public class EvbebexMsg
    {
        public int Version { get; set; }
        public int Type1 { get; set; }
        public int Type2 { get; set; }
        public String Identifier { get; set; }
        public String TerminalId { get; set; }
        public Payload Payload { get; set; }

        public static EvbebexMsg Encode(int type1, int type2, int version, Payload payload) {
            EvbebexMsg msg = new EvbebexMsg();
            msg.Type1 = type1;
            msg.Type2 = type2;
            msg.Version = version;
            msg.Payload = payload;
            return msg;
        }
        public  byte[] ToBytes(int softVer){
            int payload_len = 0;
            byte[] payloadBytes = null;
            if (Payload != null) {
                payloadBytes = Payload.ToBytes(this.Version, softVer);
                if (payloadBytes != null) {
                    payload_len = payloadBytes.Length;
                }
            }
            int frameLen = 9 + payload_len;
            // Type1 0 with Type2 0xFF uses a two-byte length, which adds one byte and shifts every
            // later field by one. With no id and 3 payload bytes, frameLen is 13 and the length is
            // written as 00 04.
            if (Type1 == 0 && Type2 == 255)
            {
                frameLen++;
            }
            byte[] tid = new byte[0];
            // A null or empty identifier sends an id length of 0 and no id bytes.
            if (Identifier != null && !Identifier.Equals("")) {
                tid = ByteHexUtil.HexStringToByteArray(Identifier);
                frameLen += tid.Length;
            }
            byte[] ret = new byte[frameLen];
            ret[0] = 0xDD;
            ret[1] = 0x0D;
            ret[2] = (byte)Type1;
            ret[3] = (byte)Type2;
            // The length counts the id-length byte, the id and the payload. With no id and 3
            // payload bytes: frameLen 12, length 4. Values above 255 are truncated.
            ret[4] = (byte)(frameLen - 8);
            int offset = 0;
            if (Type1 == 0 && Type2 == 0xFF)
            {
                offset = 1;
                ret[4] = (byte)((frameLen - 9) >> 8);
                ret[5] = (byte)((frameLen - 9) & 0xFF);
            }
            ret[5 + offset] = (byte)tid.Length;
            for (int i = 0; i < tid.Length; i++)
            {
                ret[6 + i + offset] = tid[i];
            }
            if (Payload != null)
            {
                Array.Copy(payloadBytes, 0, ret, 6 + tid.Length + offset, payloadBytes.Length);
            }
            // The CRC covers bytes 1 to frameLen - 4, the same span that DecodeV13 checks.
            byte[] chk = new byte[frameLen - 4];
            Array.Copy(ret,1, chk,0, chk.Length );
            int crc = BrariZa.Util.CRC16Util.getCrc16Modbus(chk);
            ret[frameLen - 3] = (byte)(crc >> 8);
            ret[frameLen - 2] = (byte)(crc & 0xFF);
            ret[frameLen - 1] = 0x77;
            return ret;
        }
    }
}
