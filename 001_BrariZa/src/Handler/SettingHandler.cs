/*
 * Exports the device's settings to a file, or imports settings from a file, through a
 * request/response exchange on the CommunBus. Both operations first read every code in cmdCode, 15
 * per 0xA1 request, collecting each answer into reqSettings. Export then saves the collected
 * values with SettingUtil.Save. Import keeps only the file values that differ from the device's
 * and writes them 15 per 0xA0 request, sending each next batch when the write is acknowledged.
 * op_type (1 export, 2 import), cmdIdx and startedHandler carry the progress between messages.
 * SettingProgressHandler reports fractions and ends with 1.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrariZa.Util;
using BrariZa.Ptcl;
using BrariZa.Commun;
using BrariZa.System;
using BrariZa.JsonModel;
namespace BrariZa.Handler
{
    /// <summary>
    /// 设置监听参数
    /// </summary>
    public class SettingProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 1 for export, 2 for import; for an import file rejected before starting, this is
        /// whatever operation was current at the time.
        /// </summary>
        public int OpType { get; set; }
        public String Message { get; set; }
        public float Progress { get; set; }
    }
    /// <summary>
    /// 设置参数处理
    /// </summary>
    public class SettingHandler : CommunBusListener
    {
        public delegate void SettingProgressEventHandler(object sender, SettingProgressEventArgs e);

        public event SettingProgressEventHandler SettingProgressHandler;


        CommunBus _communBus;
        public EchoData EchoData { get; set; }
        /// <summary>
        /// Registers this handler as a bus listener, which is how MessageReceived receives replies.
        /// </summary>
        public CommunBus CommunBus
        {
            set
            {
                _communBus = value;
                if (_communBus != null)
                {
                    _communBus.AddCommunBusListener(this);
                }
            }
        }

        /// <summary>
        /// On connect it keeps the device's echo data; on disconnect it returns to idle, abandoning
        /// any running export or import.
        /// </summary>
        void CommunBusConnectChanged(object sender, ConnectEventArgs e)
        {
            if (e.Connected)
            {
                EchoData = e.EchoData;
            }
            else
            {
                EchoData = null;
                startedHandler = false;
                op_type = 0;
            }
        }

        /// <summary>
        /// Device values by code, accumulated over all read batches of one operation.
        /// </summary>
        IDictionary<int,Setting> reqSettings = new Dictionary<int,Setting>();
        IDictionary<int, Setting> fileSettings = null;
        /// <summary>
        /// File entries whose values differ from the device's; these are the only ones written
        /// during import.
        /// </summary>
        IDictionary<int, Setting> writeSettings = null;

        /// <summary>
        /// Codes in the outstanding read request, used to recognise its answer.
        /// </summary>
        List<short> requestCmd = new List<short>();
        short[] cmdCode = null;
        int op_type = 0;
        int step = 0;
        /// <summary>
        /// Cursor into cmdCode while reading, then reused as the cursor into writeSettings while
        /// writing.
        /// </summary>
        int cmdIdx = 0;

        int currentCnt = 0;
        bool startedHandler = false;
        String saveFile = null;

        public SettingHandler()
        {
            // 51 codes, read in this order: batches of 15, 15, 15 and 6.
            cmdCode = new short[]{
                  22, 23, 120, 65, 69,
                  57, 58, 59, 60, 64, 70, 68, 71,
                  50, 51, 52, 53, 56, 90, 91, 92, 93, 94, 95, 96, 97, 99, 100, 102, 103, 104, 105, 106, 107,
                  98, 101, 54, 55, 108,
                  77, 78, 79, 75, 76, 80, 81, 82, 83, 84, 124, 126
            };
        }
        /// <summary>
        /// 导出参数
        /// </summary>
        /// <param name="file"></param>
        public void ExportSettings(string file) { 
            // A null or empty path is ignored and no event is raised.
            if(file == null || file.Equals(""))
            {
                return;
            }
            op_type = 1;
            saveFile = file;
            startedHandler = true;
            cmdIdx = 0;
            reqSettings.Clear();
            LoadSettingByCount(15);
        }
        /// <summary>
        /// 从文件中导入参数
        /// </summary>
        /// <param name="file"></param>
        public void ImportSettings(string file) {
            // An unreadable or empty file ends the call with a single event carrying a message and
            // a progress of 1.0.
            fileSettings = SettingUtil.LoadSettings(file);
            if (fileSettings == null || fileSettings.Keys.Count == 0)
            {
                SettingProgressEventArgs arg = new SettingProgressEventArgs();
                arg.OpType = op_type;
                arg.Message = "导入文件无效!";
                arg.Progress = 1.0f;
                SettingProgressHandler.Invoke(this,arg);
                return;
            }
            else
            {
                startedHandler = true;
                op_type = 2;
                cmdIdx = 0;
                reqSettings.Clear();
                LoadSettingByCount(15);
            }
        }

        /// <summary>
        /// 按数量获取参数
        /// </summary>
        /// <param name="count"></param>
        private void LoadSettingByCount(int count) {
            // Each code is sent as two big-endian bytes: 120 becomes 00 78. The count is clipped
            // at the end of the list, so with cmdIdx at 45 only 6 codes are sent. cmdIdx moves
            // forward before the reply, so MessageReceived can tell whether codes remain.
            requestCmd.Clear();
            if ((cmdIdx + count) > cmdCode.Length)
            {
                count = cmdCode.Length - cmdIdx;
            }
            byte[] request = new byte[count * 2];
            int idx = 0;
            for (int i = 0; i < count; i++)
            {
                short code = cmdCode[i + cmdIdx];
                requestCmd.Add(code);
                request[idx] = (byte)((code >> 8)&0xFF);
                request[idx + 1] = (byte)(code & 0xFF);
                idx += 2;
            }
            cmdIdx += count;
            SendToActiveDevice(0xA1, request);
        }
        /// <summary>
        /// 按一定数量写入
        /// </summary>
        /// <param name="count"></param>
        private void WriteSettingByCount(int count) { 
            // Encodes the next batch of settings in key order, using protocol 13 and the active
            // device's SoftVer, and concatenates them into one 0xA0 request. With 20 differing
            // codes this sends 15, then 5.
            if(writeSettings != null && writeSettings.Count > 0)
            {
                if ((cmdIdx + count) > writeSettings.Keys.Count)
                {
                    count = writeSettings.Count - cmdIdx;
                }
                byte[] writeBuff = new byte[1024];
                int idx = 0;
                int[] ckeys = writeSettings.Keys.ToArray();
                for (int i = 0; i < count; i++)
                {
                    Setting setting = writeSettings[ckeys[i + cmdIdx]];
                    byte[] cmd = setting.ToBytes(13, SystemContext.ActiveChannel.ActiveDevice.SoftVer);
                    Array.Copy(cmd, 0, writeBuff, idx, cmd.Length);
                    idx += cmd.Length;
                }
                byte[] request = new byte[idx];
                Array.Copy(writeBuff, request, idx);
                cmdIdx += count;
                SendToActiveDevice(0xA0, request);
            }
        }

        /// <summary>
        /// Sent as SendMsgToActiveDevice sends by default: no identifier in single mode, priority 1.
        /// </summary>
        private void SendToActiveDevice(int type2, byte[] request)
        {
            CommunChannel channel = SystemContext.ActiveChannel;
            if (_communBus != null && channel != null && channel.ActiveDevice != null)
            {
                EvbebexMsg msg = EvbebexMsg.Encode(0, type2, 13, new BytesPayload(request));
                msg.Identifier = SystemConfig.Ins().AppMode == AppModeEnum.Single ? null : channel.ActiveDevice.Identifier;
                _communBus.Send(channel.Id, msg, 1);
            }
        }

        public void CommunBusChanged(CommunBusStatus busStatus, string channel, Dev.Device dev)
        {
        }

        /// <summary>
        /// Each Settings answer asks for the next batch; after the last one export saves the file
        /// and import writes the file's changed values, a batch per 0/0xA0 response.
        /// </summary>
        public void MessageReceived(string channel, EvbebexMsg msg)
        {
            if (!startedHandler)
            {
                return;
            }
            // The channel's polling also reads settings: only an answer to this handler's request
            // counts.
            if (msg.Payload is Settings && ((Settings)msg.Payload).ToList().All(s => requestCmd.Contains((short)s.Code)))
            {
                foreach (Setting setting in ((Settings)msg.Payload).ToList())
                {
                    // Entries are stored by code, so a repeated code keeps its latest value.
                    reqSettings[setting.Code] = setting;
                }
                if (cmdIdx < cmdCode.Length)
                {
                    // After the first batch of the 51 codes this reports 15/51, about 0.29.
                    RaiseProgress(op_type, (float)cmdIdx / cmdCode.Length);
                    LoadSettingByCount(15);
                }
                else if (op_type == 1)
                {
                    SettingUtil.Save(reqSettings, saveFile);
                    Finish();
                }
                else if (op_type == 2)
                {
                    // Only codes the device reported are considered, and values are compared as
                    // strings, so "05" and "5" count as different.
                    writeSettings = fileSettings.Where(s => reqSettings.ContainsKey(s.Key) && s.Value.Value != reqSettings[s.Key].Value)
                        .ToDictionary(s => s.Key, s => s.Value);
                    cmdIdx = 0;
                    WriteNextOrFinish();
                }
            }
            else if (msg.Payload is Response && op_type == 2 && ((Response)msg.Payload).CmdType2 == 0xA0)
            {
                WriteNextOrFinish();
            }
        }

        private void WriteNextOrFinish()
        {
            // With nothing to write, import finishes at once with progress 1.0.
            if (cmdIdx < writeSettings.Count)
            {
                WriteSettingByCount(15);
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Returns to idle before the event, so a listener may start the next operation.
        /// </summary>
        private void Finish()
        {
            int opType = op_type;
            startedHandler = false;
            op_type = 0;
            RaiseProgress(opType, 1.0f);
        }

        /// <summary>
        /// Message is left null, and with no subscriber nothing is raised.
        /// </summary>
        private void RaiseProgress(int opType, float progress)
        {
            SettingProgressEventArgs arg = new SettingProgressEventArgs();
            arg.OpType = opType;
            arg.Progress = progress;
            SettingProgressHandler?.Invoke(this, arg);
        }
    }
}
