/*
 * Payload that passes a prepared byte array straight through; ToBytes returns the stored reference
 * and ignores both versions.
 */
namespace BrariZa.Ptcl
{
    public class BytesPayload : Payload
    {
        public BytesPayload(byte[] pay)
        {
            Bytes = pay;
        }

        public byte[] Bytes { get; set; }

        public byte[] ToBytes(int ptclVer, int softVer)
        {
            return Bytes;
        }
    }
}
