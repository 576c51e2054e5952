/*
 * One device parameter: Code identifies it, Value holds it as text, and Length gives its encoded
 * byte count. ToBytes writes the code, a length byte and the value. The value is hex-decoded for
 * codes 2, 5 and 32, encoded as a big-endian integer for lengths 1, 2 and 4, and copied character
 * by character otherwise. Settings collects these and concatenates their encodings.
 */
using System.Collections.Generic;
using System.Linq;
using BrariZa.Util;
namespace BrariZa.Ptcl
{
    public class Setting : Payload
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public int Length { get; set; }
        public string Value { get; set; }
        public int MaxValue { get;set;}
        public int MinValue { get; set; }
        #region construction
        /// <summary>
        /// Code -1 marks an unset setting; Settings.Add skips it and ToBytes encodes it as nothing.
        /// </summary>
        public Setting()
        {
            MaxValue = 0;
            MinValue = 0;
            Code = -1;
        }

        /// <summary>
        /// MinValue and MaxValue stay 0, so IsValid returns true.
        /// </summary>
        public Setting(int code, string value, int length)
        {
            Code = code;
            Value = value;
            Length = length;
        }
        /// <summary>
        /// True only when both bounds are 0; any nonzero bound gives false.
        /// </summary>
        public bool IsValid()
        {
            if (MinValue == 0 && MaxValue == 0)
            {
                return true;
            }
            return false;
        }
        #region Implementation of IPayload
        public byte[] ToBytes(int ptclVer, int softVer)
        {
            if (Code == -1|| Length==0)
            {
                //无效设置
                return new byte[0];
            }
            else
            {
                List<byte> bs = new List<byte>();
                // With softVer 200 or more, code 300 becomes 01 2C; below 200 only the low byte 2C
                // is written.
                if (softVer >= 200)
                {
                    bs.Add((byte)(Code >> 8));
                    bs.Add((byte)(Code & 0xFF));
                }
                else
                {
                    bs.Add((byte)Code);
                }
                bs.Add((byte)Length);
                if (Code == 2)
                {
                    //设备ID
                    byte[] tmp = ByteHexUtil.HexString2Bytes(Value);
                    bs.AddRange(tmp);
                }
                else if (Code == 5)
                {
                    //保护板软件版本
                    byte[] tmp = ByteHexUtil.HexString2Bytes(Value);
                    bs.AddRange(tmp);
                }
                else if (Code == 32)
                {
                    //MAC地址
                    byte[] tmp = ByteHexUtil.HexString2Bytes(Value);
                    bs.AddRange(tmp);
                }
                else {
                    // A null or empty Value emits only the code and length bytes.
                    if (Value != null && Value.Length > 0)
                    {
                        if (Length == 1)
                        {
                            // Only the low 8 bits are kept: "300" becomes 0x2C. Value must parse
                            // as an integer for lengths 1, 2 and 4, and "-1" with Length 2 gives
                            // FF FF.
                            bs.Add((byte)(int.Parse(Value) & 0xFF));
                        }
                        else if (Length == 2)
                        {
                            int val = int.Parse(Value);
                            bs.Add((byte)((val >> 8) & 0xFF));
                            bs.Add((byte)(val & 0xFF));
                        }
                        else if (Length == 4)
                        {
                            int val = int.Parse(Value);
                            bs.Add((byte)((val >> 24) & 0xFF));
                            bs.Add((byte)((val >> 16) & 0xFF));
                            bs.Add((byte)((val >> 8) & 0xFF));
                            bs.Add((byte)(val & 0xFF));
                        }
                        else
                        {
                            // Value must have at least Length characters; each character is cast
                            // to a single byte.
                            char[] vals = Value.ToCharArray();
                            for (int i = 0; i < Length; i++)
                            {
                                bs.Add((byte)vals[i]);
                            }
                        }
                    }
                }
                
                return bs.ToArray();
            }
        }
        #endregion
        #endregion
    }
}
