/*
 * Payload carrying a text command; ToBytes encodes it with Encoding.Default and returns an empty
 * array if encoding throws.
 */
using System;
using System.Text;

namespace BrariZa.Ptcl
{
    public class ATCmdData : Payload
    {
        public String cmd = "";

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            try
            {
                return Encoding.Default.GetBytes(cmd);
            }
            catch 
            {
                return new byte[0];
            }
        }
    }
}
