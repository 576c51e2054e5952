/*
 * Payload listing setting codes, two big-endian bytes each: codes 22 and 120 give 00 16 00 78.
 * This is the same layout SettingHandler builds by hand for its 0xA1 reads.
 */
using System.Collections.Generic;

namespace BrariZa.Ptcl
{
    public class SettingCodes : Payload
    {
        public List<short> Codes { get; set; }

        public SettingCodes() {
            Codes = new List<short>();
        }

        public void AddCode(short code) {
            Codes.Add(code);
        }

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            byte[] ret = new byte[Codes.Count * 2];
            int idx = 0;
            foreach (short s in Codes) { 
                ret[idx] = (byte)((s >> 8) & 0xFF);
                ret[idx + 1] = (byte)(s & 0xFF);
                idx += 2;
            }
            return ret;
        }

        /// <summary>
        /// Appends in array order and keeps duplicates.
        /// </summary>
        public void AddCodes(short[] cds)
        {
            foreach (short s in cds) {
                AddCode(s);
            }
        }
    }
}
