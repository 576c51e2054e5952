// Part of the stand-in for BMS packs on a serial line (see Program.cs).
using System;
using System.Collections.Generic;

namespace BmsDevice
{
    /// <summary>
    /// One simulated BMS pack: the state it keeps and the payloads it answers with, laid out as
    /// the library's PayloadCodec decodes them.
    /// </summary>
    public class Pack
    {
        public const int BootLoaderType = 1;

        public Pack(string id, int index)
        {
            Id = id;
            DeviceId = "A1B2C3D4E5" + index.ToString("X2");
            Sn = "0000000000000000";
            Cids = new uint[] { 0x31323334, 0x35363738, (uint)(0x41424300 + index), 0 };
            foreach (var s in DefaultSettings)
            {
                Settings[s.Key] = Encode(s.Value, SizeOf(s.Key));
            }
        }

        /// <summary>The id it answers to on the line; null answers id-less requests only.</summary>
        public string Id { get; }
        public int DevType { get; set; } = 3380;
        public int SoftVer { get; set; } = 301;
        public int SoftDate { get; set; } = ((2024 - 2000) << 9) | (5 << 5) | 20;
        public string DeviceId { get; set; }
        public string Sn { get; set; }
        public uint[] Cids { get; }
        public bool ChargeMos { get; set; } = true;
        public bool DischargeMos { get; set; } = true;
        public int RestartCount { get; set; }
        public bool BootLoader { get; set; }
        /// <summary>False after a power mode or power off command: the pack stops answering.</summary>
        public bool Powered { get; set; } = true;
        public int[] CellMv { get; set; } = { 3301, 3302, 3299, 3300, 3305, 3298, 3301, 3300, 3302, 3297, 3300, 3303, 3301, 3299, 3300, 3302 };
        public double[] TempsC { get; set; } = { 25.0, 26.5 };
        /// <summary>Setting values by code, big-endian, in the size the device keeps them.</summary>
        public Dictionary<int, byte[]> Settings { get; } = new Dictionary<int, byte[]>();
        /// <summary>The firmware image received through the boot loader.</summary>
        public byte[] Firmware { get; private set; } = new byte[0];

        static readonly Dictionary<int, long> DefaultSettings = new Dictionary<int, long>
        {
            { 16, 4 }, { 19, 0x1A1 }, { 21, 16 }, { 22, 1 }, { 23, 100000 }, { 25, 9800 }, { 27, 9900 },
            { 41, 0 }, { 43, 0xAA }, { 85, 3600 }, { 120, 96000 },
            { 50, 1 }, { 51, 3400 }, { 52, 30 }, { 53, 10 }, { 56, 60 },
            { 57, 3600 }, { 58, 2800 }, { 59, 2000 }, { 60, 2000 }, { 62, 3650 }, { 63, 3500 }, { 64, 3450 }, { 67, 2600 },
            { 65, 2500 }, { 66, 2700 }, { 68, 2900 }, { 69, 60 }, { 70, 300 }, { 71, 200 },
            { 54, 3231 }, { 55, 2931 }, { 90, 3331 }, { 91, 3281 }, { 92, 2731 }, { 93, 2781 }, { 94, 3381 },
            { 95, 3331 }, { 96, 2681 }, { 97, 2731 }, { 98, 3531 }, { 99, 3481 }, { 100, 3431 }, { 101, 3381 },
            { 102, 2631 }, { 103, 2681 }, { 104, 3581 }, { 105, 3531 }, { 106, 2581 }, { 107, 2631 },
            { 108, 3731 }, { 110, 1 }, { 111, 2481 }, { 112, 2531 },
            { 75, 100 }, { 76, 2000 }, { 77, 150 }, { 78, 1000 }, { 79, 200 }, { 80, 500 }, { 81, 300 },
            { 82, 100 }, { 83, 50 }, { 84, 20 },
            { 124, 100000 }, { 126, 0 }, { 129, 100000 }, { 131, 0 }
        };

        /// <summary>Sizes as the program's SettingUtil.GetLengthByCode gives them.</summary>
        public static int SizeOf(int code)
        {
            switch (code)
            {
                case 2:
                    return 6;
                case 7:
                    return 8;
                case 15: case 17: case 19: case 23: case 39: case 85:
                case 120: case 122: case 124: case 126: case 129: case 131:
                    return 4;
                default:
                    return 2;
            }
        }

        static byte[] Encode(long value, int size)
        {
            byte[] b = new byte[size];
            for (int i = 0; i < size; i++)
            {
                b[i] = (byte)(value >> (8 * (size - 1 - i)));
            }
            return b;
        }

        static void Put16(List<byte> b, int v)
        {
            b.Add((byte)(v >> 8));
            b.Add((byte)v);
        }

        static byte[] Hex(string hex, int size)
        {
            byte[] b = new byte[size];
            for (int i = 0; i < size && 2 * i + 1 < hex.Length; i++)
            {
                b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return b;
        }

        /// <summary>0/0x0B echo: 41 bytes.</summary>
        public byte[] Echo()
        {
            var b = new List<byte>();
            Put16(b, BootLoader ? BootLoaderType : DevType);
            Put16(b, SoftVer);
            Put16(b, SoftDate);
            b.AddRange(Hex(DeviceId, 6));
            foreach (uint c in Cids)
            {
                b.AddRange(Encode(c, 4));
            }
            b.AddRange(Hex(Sn, 8));
            b.AddRange(new byte[] { 0, 1, 0, 0, 0 });
            return b.ToArray();
        }

        /// <summary>3/0x31 basic data.</summary>
        public byte[] BasicData()
        {
            var b = new List<byte>();
            int sum = 0;
            foreach (int mv in CellMv)
            {
                sum += mv;
            }
            Put16(b, sum / 10);
            Put16(b, 150);
            Put16(b, 8000);
            Put16(b, 8000);
            Put16(b, 12);
            b.Add((byte)CellMv.Length);
            Put16(b, 0);
            Put16(b, 0);
            Put16(b, 0);
            int status = (ChargeMos ? 1 : 0) | (DischargeMos ? 2 : 0) | (Sn != "0000000000000000" ? 0x20 : 0);
            b.Add((byte)status);
            b.Add((byte)TempsC.Length);
            foreach (double t in TempsC)
            {
                Put16(b, (int)Math.Round(t * 10) + 2731);
            }
            Put16(b, 0);
            Put16(b, RestartCount);
            Put16(b, 0);
            for (int i = 0; i < TempsC.Length; i += 2)
            {
                b.Add((byte)(((i + 1) << 4) | (i + 2 <= TempsC.Length ? i + 2 : 0)));
            }
            return b.ToArray();
        }

        /// <summary>3/0x41 cell volts.</summary>
        public byte[] CellVolts()
        {
            var b = new List<byte>();
            Put16(b, CellMv.Length * 2);
            foreach (int mv in CellMv)
            {
                Put16(b, mv);
            }
            return b.ToArray();
        }

        /// <summary>T1/0xA2 answer to a read of the given codes; unknown codes are left out.</summary>
        public byte[] ReadSettings(byte[] codes)
        {
            var b = new List<byte>();
            for (int i = 0; i + 1 < codes.Length; i += 2)
            {
                int code = codes[i] << 8 | codes[i + 1];
                if (Settings.TryGetValue(code, out byte[] value))
                {
                    Put16(b, code);
                    b.Add((byte)value.Length);
                    b.AddRange(value);
                }
            }
            return b.ToArray();
        }

        /// <summary>Reads (code u16, length u8, value) entries, as Setting.ToBytes writes them from soft version 200.</summary>
        public static List<KeyValuePair<int, byte[]>> ParseEntries(byte[] data)
        {
            var list = new List<KeyValuePair<int, byte[]>>();
            int i = 0;
            while (i + 3 <= data.Length)
            {
                int code = data[i] << 8 | data[i + 1];
                int len = data[i + 2];
                if (i + 3 + len > data.Length)
                {
                    break;
                }
                byte[] value = new byte[len];
                Array.Copy(data, i + 3, value, 0, len);
                list.Add(new KeyValuePair<int, byte[]>(code, value));
                i += 3 + len;
            }
            return list;
        }

        /// <summary>0/0xA0: stores the settings it keeps and returns how many it stored.</summary>
        public int WriteSettings(byte[] data)
        {
            int count = 0;
            foreach (var e in ParseEntries(data))
            {
                if (Settings.ContainsKey(e.Key))
                {
                    Settings[e.Key] = e.Value;
                    count++;
                }
            }
            return count;
        }

        /// <summary>0/0x03: device id (code 2), date (5), SN (7) and device type (6).</summary>
        public void WriteSn(byte[] data)
        {
            foreach (var e in ParseEntries(data))
            {
                string hex = BitConverter.ToString(e.Value).Replace("-", "");
                int num = e.Value.Length == 2 ? e.Value[0] << 8 | e.Value[1] : 0;
                switch (e.Key)
                {
                    case 2:
                        DeviceId = hex;
                        break;
                    case 5:
                        SoftDate = num;
                        break;
                    case 6:
                        DevType = num;
                        break;
                    case 7:
                        Sn = hex;
                        break;
                }
            }
        }

        /// <summary>
        /// 0/0xFF in the boot loader: [offset u32] with no chunk at offset 0 starts the update,
        /// [offset u32 + chunk] stores the chunk, [offset u32] past 0 ends it and leaves the boot
        /// loader. Returns the next offset.
        /// </summary>
        public int Burn(byte[] data)
        {
            int offset = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
            int len = data.Length - 4;
            if (len == 0)
            {
                if (offset == 0)
                {
                    Firmware = new byte[0];
                }
                else
                {
                    byte[] image = new byte[offset];
                    Array.Copy(Firmware, image, Math.Min(offset, Firmware.Length));
                    Firmware = image;
                    BootLoader = false;
                }
                return offset;
            }
            if (Firmware.Length < offset + len)
            {
                byte[] image = new byte[offset + len];
                Array.Copy(Firmware, image, Firmware.Length);
                Firmware = image;
            }
            Array.Copy(data, 4, Firmware, offset, len);
            return offset + len;
        }
    }
}
