/*
 * Reads a whole file and, when the byte at offset 100 is 0x0a, extracts a payload from it; any
 * other flag returns the file bytes unchanged. Bytes 101-102 give a big-endian split offset and
 * bytes 103-104 a gap length. The payload runs from offset 105 up to the split, skips the gap, and
 * stops 120 bytes before the end. A file shorter than 101 bytes throws at the flag read.
 */
using System;
using System.IO;

namespace BrariZa.Util
{
    public class HexBinFileUtil
    {
        public static int EncryptFile(string inPath, string outPath)
        {
            return 0;
        }

        public static byte[] DecryptFile(string inPath)
        {
            int readBytesCount = 0;
            FileStream stream = new FileStream(inPath, FileMode.Open);
            byte[] allBytes = new byte[stream.Length];
            readBytesCount = stream.Read(allBytes, 0, allBytes.Length);
            stream.Close();
            byte flag=allBytes[100];
            if (flag==0x0a)         //自动升级标志
            {
                int endIndex = allBytes[101] << 8;
                endIndex |= allBytes[102] & 0xFF;

                int mid = allBytes[103] << 8;
                mid |= allBytes[104] & 0xFF;

                Console.WriteLine("MidIdx:" + endIndex + " - MidNum: " + mid);

                // E.g. length 1000, split 300 and gap 50 give sum 725: bytes 105-299, then bytes
                // 350-879.
                int sum = readBytesCount - 105 - mid - 120;

                byte[] firm = new byte[sum];
                int backSize = endIndex - 105;
                Array.Copy(allBytes, 105, firm, 0, backSize);
                int forwardSize = sum - backSize;
                Array.Copy(allBytes, endIndex + mid, firm, endIndex - 105, forwardSize);
                return firm;
            }else
                return allBytes;
        }
    }
}
