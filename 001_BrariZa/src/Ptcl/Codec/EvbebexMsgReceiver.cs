/*
 * Rebuilds whole frames from a byte stream whose chunks may split or join frames. Receive appends
 * each chunk to a 1024-byte buffer and scans for a 0xDD start byte. The length byte at offset 4
 * locates where the 0x77 end byte must be, and a complete frame goes to EvbebexMsgCodec. Decoded
 * frames are cut from the buffer, and a partial frame is moved to the front to wait for more
 * bytes. buffer and idx persist between calls, so each stream needs its own receiver.
 */
using System;
using System.Collections.Generic;
using ZenviRix.Ptcl;
using NLog;
namespace BrariZa.Ptcl.Codec
{
    public class EvbebexMsgReceiver
    {
        byte[] buffer = new byte[1024];
        int idx = 0;
        private Logger logger = LogManager.GetCurrentClassLogger();
        public List<EvbebexMsg> Receive(byte[] data)
        {
            List<EvbebexMsg> ret = new List<EvbebexMsg>();
            int count = data.Length;
            string datastr = BitConverter.ToString(data, 0, data.Length).Replace("-", string.Empty).ToUpper();
            logger.Info("[RECV]:[" + count + "]<--" + datastr);
            
                try
                {
                    // When the chunk would not fit, the buffered bytes are discarded and the chunk
                    // is stored from the start. A chunk larger than 1024 bytes makes the copy
                    // throw, and the catch empties the buffer.
                    if (idx + count > buffer.Length)
                    {
                        idx = 0;
                    }
                    Array.Copy(data, 0, buffer, idx, data.Length);
                    idx += data.Length;
                    int i = 0;
                    while (i < idx)
                    {
                        if (buffer[i] == 0xDD)
                        {
                            if ((i + 4) < idx)
                            {
                                // A frame is 8 + len bytes, so its end byte sits at i + 7 + len:
                                // with len 4 and i 0 that is index 11. end < idx means that byte
                                // has already arrived.
                                int len = buffer[i + 4];
                                int end = 7 + i + len;
                                if (end < idx)
                                {
                                    // If the end byte is not 0x77, this 0xDD is not treated as a
                                    // frame start and the scan moves on.
                                    if (buffer[end] == 0x77)
                                    {
                                        //找到消息体
                                        byte[] msg = new byte[8 + len];
                                        Array.Copy(buffer, i, msg, 0, 8 + len);
                                        EvbebexMsg rst = EvbebexMsgCodec.DecodeMsg(msg);
                                        if (rst != null)
                                        {
                                            ret.Add(rst);
                                            i = end;
                                            if (i + 1 == idx)
                                            {
                                                idx = 0;
                                                break;
                                            }
                                            // Remaining bytes move to the front, and i = -1
                                            // restarts the scan at 0 after the increment.
                                            Array.Copy(buffer, i + 1, buffer, 0, idx - i - 1);
                                            idx = idx - i - 1;
                                            i = -1;
                                        }
                                        else {
                                            // A frame that fails to decode discards everything
                                            // buffered, including any frames after it.
                                            idx = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // The frame is incomplete, so it is moved to the front and
                                    // kept for the next call. Bytes with no 0xDD stay buffered
                                    // until the overflow check resets the buffer.
                                    if (i != 0)
                                    {
                                        Array.Copy(buffer, i, buffer, 0, idx - i);
                                        idx = idx - i;
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                if (i != 0)
                                {
                                    Array.Copy(buffer, i, buffer, 0, idx - i);
                                    idx = idx - i;
                                }
                                break;
                            }
                        }
                        i = i + 1;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("[EvbebexMsgReceiver]" + ex.StackTrace);
                    idx = 0;
                }
            
            return ret;
        }
    }
}
