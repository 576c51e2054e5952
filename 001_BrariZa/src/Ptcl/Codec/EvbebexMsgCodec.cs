/*
 * Decodes one complete frame into an EvbebexMsg; null means the frame was rejected. DecodeMsg
 * accepts only frames whose version byte is 0x0D. DecodeV13 checks the 0xDD start and 0x77 end,
 * verifies the CRC-16/Modbus, reads the type bytes, the length and the device id, and picks a
 * PayloadCodec decoder by Type1 and Type2. The layout is 0xDD, version, Type1, Type2, length, id
 * length, id, data, CRC high, CRC low, 0x77.
 */
using System;
using ZenviRix.Ptcl;
using BrariZa.Util;
namespace BrariZa.Ptcl.Codec
{
    public class EvbebexMsgCodec
    {
        public static EvbebexMsg DecodeMsg(byte[] msg)
        {
            EvbebexMsg e_msg = null;
            if ((msg[1] & 0xFF) == 0x0D)
            {
                e_msg = DecodeV13(msg);
            }
            return e_msg;
        }
        static EvbebexMsg DecodeV13(byte[] msg)
        {
            EvbebexMsg ret = new EvbebexMsg();
            int msgLen = msg.Length;
            if (msg[0] != 0xDD || msg[msgLen - 1] != 0x77) {
                return null;
            }
            int ver = msg[1];
            if (ver != 0x0D)
            {
                return ret;
            }
            else
            {
                // The CRC is stored big-endian just before the end byte. It covers everything from
                // the version byte to the last data byte: indices 1 to 8 of a 12-byte frame.
                int chksum = (msg[msg.Length - 3] & 0xFF) << 8;
                chksum |= msg[msg.Length - 2] & 0xFF;
                byte[] chkdata = new byte[msg.Length - 4];
                Array.Copy(msg, 1, chkdata, 0, chkdata.Length);
                int chksum2 = CRC16Util.getCrc16Modbus(chkdata);
                if (chksum != chksum2) {
                    return null;
                }
                ret.Version = ver;
                ret.Type1 = msg[2];
                ret.Type2 = msg[3];
                int len = msg[4] & 0xFF;
                int devIdLen = msg[5] & 0xFF;
                if (devIdLen > 0)
                {
                    byte[] devId = new byte[devIdLen];
                    for (int i = 0; i < devIdLen; i++)
                    {
                        devId[i] = msg[i + 6];
                    }
                    // The id becomes a hex string; a frame without an id is given "00".
                    ret.Identifier = ByteHexUtil.ByteArrayToHexString(devId);
                }
                else {
                    ret.Identifier = "00";
                }
                // The length counts the id-length byte, the id and the data. With no id and a
                // length of 4, the data is 3 bytes and the frame is 12 bytes.
                byte[] dat = new byte[len - devIdLen - 1];
                for (int i = 0; i < dat.Length; i++)
                {
                    dat[i] = msg[devIdLen + 6 + i];
                }
                Payload pl = null;
                // An unknown Type2 under Type1 0x00 or 0x03 rejects the frame. Type1 0x03 with
                // Type2 0x0B, or any other Type1, yields a message with no payload.
                switch (ret.Type1)
                {
                    case 0x00:
                        switch (ret.Type2)
                        {
                            case 0x00:
                                pl = PayloadCodec.DecodeResp(dat);
                                break;
                            case 0x0B:
                                pl = PayloadCodec.DecodeEchoData(dat);
                                break;
                            case 0xA2:
                                pl = PayloadCodec.DecodeSetting(dat);
                                break;
                            default:
                                return null;
                        }
                        break;
                    case 0x03:
                        switch (ret.Type2)
                        {
                            case 0x0B:
                                break;
                            case 0x31:
                                pl = PayloadCodec.DecodeBDD(dat);
                                break;
                            case 0x41:
                                pl = PayloadCodec.DecodeBIDD(dat);
                                break;
                            case 0xA2:
                                pl = PayloadCodec.DecodeSetting(dat);
                                break;
                            default:
                                return null;
                        }
                        break;
                }
                if (pl != null)
                {
                    ret.Payload = pl;
                }
                return ret;
            }
        }

    }
}
