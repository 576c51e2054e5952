/*
 * Payload for a device's reply to a command. SettingHandler matches CmdType2 0xA0 to detect write
 * acknowledgements. ToBytes returns an empty array.
 */
using System;

namespace BrariZa.Ptcl
{
    public class Response : Payload
    {
        public int CmdType1 { get; set; }
        public int CmdType2 { get; set; }
        public String TerminalId { get; set; }
        public String FromId { get; set; }
        public int Result { get; set; }
        public byte[] RespData { get; set; }
        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return new byte[0];
        }
    }
}
