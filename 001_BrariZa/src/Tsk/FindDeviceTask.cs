/*
 * Periodically sends a discovery command on a channel. In mode 0 it resends while there is no
 * connected active device; otherwise it resends only after the device has been silent for more
 * than 3 s. In other modes it scans addresses 00 up to maxDev-1 and addresses the command to the
 * next one that has no Device or a disconnected one.
 */
using System;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;

namespace BrariZa.Tsk
{
    class FindDeviceTask : TimedTask
    {
        public FindDeviceTask(CommunChannel channel, String name, int gap, EvbebexMsg cmd, int maxDev)
            :base(channel, name, gap)
        {
            command = cmd;
            this.maxDev = maxDev;
        }
 
        private EvbebexMsg command;

        private int idx = 0;

        private int maxDev = 16;

        /// <summary>
        /// Grows by Gap on every run and limits keep-alive resends to one per 3 s; it is reset
        /// after 10 s.
        /// </summary>
        private long wait_tm = 0;

        public override void DoTask(int mode)
        {
            // lck is static, so every FindDeviceTask instance shares one lock.
            lock (lck)
            {
                wait_tm += Gap;
                if (mode == 0)
                {
                    if (Channel.ActiveDevice == null ||
                        !Channel.ActiveDevice.Connected)
                    {
                        Channel.SendMsg(command, 0);
                    }
                    else
                    {
                        long tick = DateTime.Now.Ticks / 10000;
                        long diff = tick - Channel.ActiveDevice.ActiveTime;
                        // Example with Gap 1000: wait_tm goes 1000, 2000, 3000, 4000. A device
                        // silent for 3.5 s therefore gets its resend on the fourth run, and
                        // wait_tm returns to 0.
                        if ((diff > 3000) && (wait_tm > 3000))
                        {
                            Channel.SendMsg(command, 0);
                            wait_tm = 0;
                        }
                        if (wait_tm > 10000) wait_tm = 0;
                    }
                }
                else
                {
                    RunMultiMode();
                }
            }
           
        }

        private void RunMultiMode()
        {
            bool needSend = false;

            while (idx < maxDev && !needSend)
            {
                // Keys are two uppercase hex digits, so index 10 gives 0A.
                String key = Convert.ToString(idx, 16).PadLeft(2, '0').ToUpper();
                if (!Channel.Devices.ContainsKey(key))
                {
                    needSend = true;
                }
                else {
                    Device device = Channel.Devices[key];

                    if (device != null && !device.Connected)
                    {
                        needSend = true;
                    }
                }
               
                if (needSend)
                {
                    command.Identifier = key;
                    Channel.SendMsg(command, 0);
                }

                // idx is kept between runs so the scan resumes where it stopped. After the last
                // address it wraps to 0 and ends the run even if nothing was sent.
                idx++;
                if (idx == maxDev)
                {
                    idx = 0;
                    break;
                }
            }
        }

        public override void Clear()
        {
            idx = 0;
        }

        static Object lck = new Object();
    }
}
