// Part of the stand-in for BMS packs on a serial line (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO.Ports;
using BrariZa.Ptcl;
using BrariZa.Util;

namespace BmsDevice
{
    /// <summary>
    /// The packs' end of the serial line: reads the tool's frames (0/0xFF with its two-byte
    /// length) and lets the addressed pack answer, framed by the library's own EvbebexMsg.
    /// </summary>
    public class PackPort : IDisposable
    {
        readonly SerialPort port;
        readonly List<byte> buffer = new List<byte>();
        readonly object lck = new object();

        /// <summary>No ids: one pack answering id-less requests.</summary>
        public PackPort(string portName, params string[] ids)
        {
            Packs = new List<Pack>();
            if (ids == null || ids.Length == 0)
            {
                Packs.Add(new Pack(null, 0));
            }
            else
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    Packs.Add(new Pack(ids[i].ToUpper(), i));
                }
            }
            port = new SerialPort(portName);
            port.DataReceived += Port_DataReceived;
            port.Open();
        }

        public List<Pack> Packs { get; }

        public Pack Pack(string id)
        {
            return Packs.Find(p => p.Id == id);
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (lck)
            {
                if (!port.IsOpen)
                {
                    return;
                }
                byte[] data = new byte[port.BytesToRead];
                int n = port.Read(data, 0, data.Length);
                for (int i = 0; i < n; i++)
                {
                    buffer.Add(data[i]);
                }
                while (TakeFrame())
                {
                }
            }
        }

        /// <summary>Handles the first whole frame in the buffer; false when more bytes are needed.</summary>
        private bool TakeFrame()
        {
            int start = buffer.IndexOf(0xDD);
            if (start < 0)
            {
                buffer.Clear();
                return false;
            }
            buffer.RemoveRange(0, start);
            if (buffer.Count < 7)
            {
                return false;
            }
            bool wide = buffer[2] == 0 && buffer[3] == 0xFF;
            int len = wide ? buffer[4] << 8 | buffer[5] : buffer[4];
            int head = wide ? 6 : 5;
            int total = len + head + 3;
            if (buffer.Count < total)
            {
                return false;
            }
            byte[] frame = buffer.GetRange(0, total).ToArray();
            byte[] chk = new byte[total - 4];
            Array.Copy(frame, 1, chk, 0, chk.Length);
            int crc = CRC16Util.getCrc16Modbus(chk);
            if (frame[1] != 0x0D || frame[total - 1] != 0x77 || frame[total - 3] != (byte)(crc >> 8) || frame[total - 2] != (byte)crc)
            {
                buffer.RemoveAt(0);
                return true;
            }
            buffer.RemoveRange(0, total);
            int idLen = frame[head];
            string id = idLen == 0 ? null : BitConverter.ToString(frame, head + 1, idLen).Replace("-", "");
            byte[] payload = new byte[len - 1 - idLen];
            Array.Copy(frame, head + 1 + idLen, payload, 0, payload.Length);
            Pack pack = id == null ? Packs[0] : Pack(id);
            if (pack != null && pack.Powered)
            {
                Answer(pack, id, frame[2], frame[3], payload);
            }
            return true;
        }

        private void Answer(Pack pack, string id, int t1, int t2, byte[] payload)
        {
            if (t1 == 0 && t2 == 0x0A)
            {
                Send(id, 0, 0x0B, pack.Echo());
            }
            else if (t1 == 0 && t2 == 0xFF)
            {
                if (pack.BootLoader && payload.Length >= 4)
                {
                    int next = pack.Burn(payload);
                    Send(id, 0, 0, new byte[] { 0, 0xFF, 1, (byte)(next >> 24), (byte)(next >> 16), (byte)(next >> 8), (byte)next });
                }
            }
            else if (pack.BootLoader)
            {
                return;
            }
            else if (t1 == 3 && t2 == 0x03)
            {
                Send(id, 3, 0x31, pack.BasicData());
            }
            else if (t1 == 3 && t2 == 0x04)
            {
                Send(id, 3, 0x41, pack.CellVolts());
            }
            else if ((t1 == 0 || t1 == 3) && t2 == 0xA1)
            {
                Send(id, t1, 0xA2, pack.ReadSettings(payload));
            }
            else if (t1 == 0 && t2 == 0xA0)
            {
                int count = pack.WriteSettings(payload);
                Send(id, 0, 0, new byte[] { 0, 0xA0, 1, (byte)count });
            }
            else if (t1 == 0 && t2 == 0x03)
            {
                pack.WriteSn(payload);
                Send(id, 0, 0, new byte[] { 0, 3, 1 });
            }
            else if (t1 == 3 && t2 >= 6 && t2 <= 9)
            {
                if (t2 < 8)
                {
                    pack.ChargeMos = t2 == 6;
                }
                else
                {
                    pack.DischargeMos = t2 == 8;
                }
            }
            else if (t1 == 0 && t2 == 1)
            {
                pack.RestartCount++;
            }
            else if (t1 == 0 && t2 == 5)
            {
                pack.Powered = false;
            }
            else if (t1 == 0 && t2 == 2)
            {
                pack.BootLoader = true;
            }
        }

        private void Send(string id, int t1, int t2, byte[] payload)
        {
            EvbebexMsg msg = EvbebexMsg.Encode(t1, t2, 13, new BytesPayload(payload));
            msg.Identifier = id;
            byte[] bytes = msg.ToBytes(0);
            port.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            lock (lck)
            {
                port.Close();
            }
        }
    }
}
