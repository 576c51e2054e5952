/*
 * Cycles through a fixed list of commands on a channel. In mode 0 each run sends the next command
 * in order with no device identifier, wrapping at the end of the list. In other modes each run
 * sends command t_idx to the device at position d_idx in the channel's device dictionary. After
 * the last command it moves on to the next device.
 */
using System;
using System.Collections.Generic;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;

namespace BrariZa.Tsk
{
    // 优化循环任务
    // 规则1: 同一时刻只给一个一个设备发送报文
    // 规则2: 发送报文有次序
    //    例如，{“2.2未循环报文”，“5.2循环报文”，“4.2循环报文”，“3.4循环报文” }
    //    首先找到第一个设备,给第一个设备发送”2.2未循环报文“
    //    下一次寻找第二个设备给其发送"5.2循环报文"，
    //    ....
    //    最后一次给第一设备,给第一个设备发送"3.4循环报文"，
    //    之后将给第二个设备发送”2.2未循环报文“

    public class OptimizedLoopTask : TimedTask
    {
        public OptimizedLoopTask(CommunChannel channel, String name, int gap, List<EvbebexMsg> cmds)
            : base(channel, name, gap)
        {
            commands = cmds;
        }
        
        //设备索引数
        private int d_idx = 0;

        //任务列表索引数
        private int t_idx = 0;

        //当总线模式任务列表索引数
        private int l_idx = 0;

        /// <summary>
        /// The same message objects are reused, and Identifier is overwritten before each send.
        /// </summary>
        private List<EvbebexMsg> commands;

        public override void DoTask(int mode)
        {
            if (commands == null || commands.Count == 0) return;

            lock (lck)
            {
                if (mode == 0)
                {
                    if (l_idx >= commands.Count)
                    {
                        l_idx = 0;
                    }

                    EvbebexMsg cmd = commands[l_idx];
                    if (cmd != null)
                    {
                        // Stops an identifier left from a multi-device send from staying on the
                        // command.
                        cmd.Identifier = null;
                        Channel.SendMsg(cmd, mode);
                    }

                    l_idx++;
                }
                else
                {
                    RunMultiMode();
                }
            }
        }

        private void RunMultiMode()
        {
            int cnt = 0;

            bool empty = false;
            // Devices are chosen by enumeration position, so adding or removing a device can
            // change which device a given d_idx points to.
            foreach (String key in Channel.Devices.Keys)
            {
                if (cnt == d_idx)
                {
                    Device device = Channel.Devices[key];
                    
                    if (device.Connected)
                    {
                        EvbebexMsg cmd = commands[t_idx];

                        cmd.Identifier = Channel.Devices[key].Identifier;
                        Channel.SendMsg(cmd, 0);

                        empty = true;

                        // 任务列表索引 + 1
                        t_idx++;
                        // Example with three commands and two connected devices: runs send c0, c1
                        // and c2 to the first device, then the same three to the second, then
                        // start again with the first.
                        if (t_idx >= commands.Count)
                        {
                            t_idx = 0;

                            // 设备索引 + 1
                            d_idx++;
                        }                     
                    }
                    else
                    {
                        // d_idx and cnt both advance, so the next device is tried in the same run.
                        // Only when the skip wraps d_idx to 0 does the run end without sending.
                        d_idx++;
                    }

                    if (d_idx  >= Channel.Devices.Count)
                    {
                        d_idx = 0;
                    }
                }

                cnt++;
                if (empty)
                {
                    break;
                }
            }
        }

        public override void Clear()
        {
            d_idx = 0;
            t_idx = 0;
        }

        static Object lck = new Object();
    }
}
