/*
 * Translates between device payload bytes and protocol objects: decoders read echo, cell-voltage,
 * battery status, response and settings payloads, and encoders build echo, command-code and SN
 * requests. Every multi-byte number is big-endian. Dates travel as 16 bits, with the year offset
 * from 2000 in bits 9-15, the month in bits 5-8 and the day in bits 0-4. The settings decoder and
 * the SN encoder share one entry layout: a command code, a type byte, then a value sized by that
 * type. DecodeEchoData and DecodeBDD read fixed offsets without checking length, so a short
 * payload throws IndexOutOfRangeException; DecodeResp and DecodeSetting check lengths before
 * reading.
 */
using System;
using System.Collections.Generic;
using BrariZa.Ptcl;
using BrariZa.Util;

namespace ZenviRix.Ptcl
{ 
    public class PayloadCodec
    {
        /// <summary>
        /// 处理0502上传数据
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static EchoData DecodeEchoData(byte[] payload)
        {
            // Expects at least 39 bytes: device type, software version and packed date as 16-bit
            // values at 0, 2 and 4, a 6-byte device id at 6, four 32-bit CIDs from 12 to 27, an
            // 8-byte SN at 28, and protocol bits in 36-38; byte 39 is optional.
            EchoData data = new EchoData();

            //设备类型
            int value = payload[0] << 8;
            value |= payload[1] & 0xFF;
            data.DevType = value;

            //软件版本
            value = payload[2] << 8;
            value |= payload[3] & 0xFF;
            data.SoftVer = value;

            //软件日期
            value = payload[4] << 8;
            value |= payload[5] & 0xFF;
            // A packed date of 0 means no date, and SoftDate is left unset.
            if (value != 0)
            {
                data.SoftDate = DecodeDate(value);
            }

            //设备id
            byte[] deviceId = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                deviceId[i] = payload[i + 6];
            }
            data.DeviceId = ByteHexUtil.ByteArrayToHexString(deviceId);

            //CID0
            int cid0 = payload[12] << 24;
            // Shifting the first byte left by 24 can reach the sign bit, so a CID whose top byte
            // is 0x80 or more comes out negative.
            cid0 |= payload[13] << 16;
            cid0 |= payload[14] << 8;
            cid0 |= payload[15] & 0xFF;
            data.Cid0 = cid0;

            //CID1
            int cid1 = payload[16] << 24;
            cid1 |= payload[17] << 16;
            cid1 |= payload[18] << 8;
            cid1 |= payload[19] & 0xFF;
            data.Cid1 = cid1;

            //CID2
            int cid2 = payload[20] << 24;
            cid2 |= payload[21] << 16;
            cid2 |= payload[22] << 8;
            cid2 |= payload[23] & 0xFF;
            data.Cid2 = cid2;

            //CID3
            int cid3 = payload[24] << 24;
            cid3 |= payload[25] << 16;
            cid3 |= payload[26] << 8;
            cid3 |= payload[27] & 0xFF;
            data.Cid3 = cid3;

            //设备sn
            byte[] sn = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                sn[i] = payload[i + 28];
            }
            data.Sn = ByteHexUtil.ByteArrayToHexString(sn);

            // Bytes 36-38 hold two fields: byte 36 plus the top two bits of byte 37 form a 10-bit
            // protocol number, and the low six bits of byte 37 plus byte 38 form a 14-bit version.
            // E.g. 01 45 02 gives ptcl (1<<2)|1 = 5 and version (0x05<<8)|2 = 1282.
            int ptcl = payload[36] << 2;
            ptcl |= (payload[37] >> 6) & 0x3;
            data.Ptcl = ptcl;

            int ptclVer = (payload[37] & 0x3F) << 8;
            ptclVer |= payload[38] & 0xFF;
            data.PtclVer = ptclVer;

            // DialCode is read only when a 40th byte exists.
            if (payload.Length > 39)
            {
                data.DialCode = payload[39];
            }
            
            return data;
        }

        /// <summary>
        /// Return decoded year,month and day
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static string DecodeDate(int date)
        {
            // Day comes from bits 0-4, month from bits 5-8 and the year offset from bit 9 up. The
            // parts are joined with hyphens and no zero padding, so month 9 prints as "9".
            int day = date & 0x1F;
            int month = (date >> 5) & 0xF;
            int year = 2000 + (date >> 9);
            return year + "-" + month + "-" + day;
        }

        /// <summary>
        /// 解码0504控制指令
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static BmsVoltsData DecodeBIDD(byte[] payload)
        {
            // Bytes 0-1 hold a count, and the voltages follow as 16-bit values from byte 2;
            // DataTime is the local time of decoding.
            BmsVoltsData data = new BmsVoltsData();
            data.DataTime = DateTime.Now;

            // The count is a short, so a top byte of 0x80 or more makes it negative, and then the
            // loop reads no voltages.
            short count = (short)((payload[0] & 0xFF) << 8);
            count |= (short)(payload[1] & 0xFF);

            List<int> volts = new List<int>();
            //cell volatge
            for (int i = 0; i < count && 3 + i < payload.Length; i++)
            {
                int volt = (payload[2 + i] & 0xFF) << 8;
                volt |= (payload[3 + i] & 0xFF);

                volts.Add(volt);
                // This increment plus the loop's own makes i step by two, so i is a byte offset
                // into the voltage block and count bounds that offset. E.g. count 6 reads offsets
                // 0, 2 and 4, giving three voltages; the loop also stops when byte 3+i is past the
                // end.
                i++;
            }
            data.Volt = volts;
            return data;
        }

        public static BmsData DecodeBDD(byte[] payload)
        {
            // The fixed part runs to byte 18: voltage, current, remaining capacity, SOC and loop
            // count as 16-bit values at 0-9, bunch count at 10, two balance masks at 11-14,
            // protection flags at 15-16, MOS and run bits at 17, and the sensor count at 18.
            // Everything after that moves by two bytes per sensor.
            BmsData data = new BmsData();

            //总电压
            int volt = (payload[0] & 0xFF) << 8;
            volt |= (payload[1] & 0xFF);
            data.Volt = volt;

            //总电流
            int electric = (payload[2] & 0xFF) << 8;
            electric |= (payload[3] & 0xFF);
            // Current and remaining capacity are read unsigned, so they are never negative, and
            // are stored multiplied by 10.
            data.Electric = electric*10;

            //剩余容量
            int resCap = (payload[4] & 0xFF) << 8;
            resCap |= (payload[5] & 0xFF);
            data.ResCap = resCap * 10;

            //SOC
            int soc = (payload[6] & 0xFF) << 8;
            soc |= (payload[7] & 0xFF);
            data.Soc = soc;

            //loop count
            short loopcount = (short)((payload[8] & 0xFF) << 8);
            loopcount |= (short)(payload[9] & 0xFF);
            data.LoopCount = loopcount;

            //bunch count
            int bunchCount = payload[10] & 0xFF;
            data.BunchCount = bunchCount;

            
            // Slots 0-15 come from the mask at bytes 11-12 and slots 16-31 from the mask at 13-14,
            // with bit i setting slot i, lowest bit first; e.g. a first mask of 0x0005 marks slots
            // 0 and 2.
            int[] balanceStatus = new int[32];

            //cell balance status
            int cellStatus = (payload[11] & 0xFF) << 8;
            cellStatus |= (payload[12] & 0xFF);
            for (int i = 0; i < 16; i++)
            {
                int m = 1 << i;
                if ((cellStatus & m) == m)
                {
                    balanceStatus[i] = 1;
                }
                else
                {
                    balanceStatus[i] = 0;
                }
            }

            data.BalanceRaw = cellStatus;
            // multi pieces bms
            cellStatus = (payload[13] & 0xFF) << 8;
            cellStatus |= (payload[14] & 0xFF);
            for (int i = 0; i < 16; i++)
            {
                int m = 1 << i;
                if ((cellStatus & m) == m)
                {
                    balanceStatus[i + 16] = 1;
                }
                else
                {
                    balanceStatus[i + 16] = 0;
                }
            }
            // BalanceRaw keeps the first mask in the low 16 bits and the second in the high 16; a
            // second mask of 0x8000 or more makes it negative.
            data.BalanceRaw |= cellStatus << 16;
            data.BalanceStatus = balanceStatus;
            
            //protection status
            ProtectStatus protect = new ProtectStatus();
            // Raw is bytes 15-16 read big-endian; adding the low byte equals OR-ing it, because
            // the low eight bits of the shifted value are zero.
            protect.Raw = (short)(payload[15] << 8);
            protect.Raw += payload[16];

            // Each flag takes one bit, from bit 7 down to bit 0 of byte 15 and then of byte 16;
            // this code only ever sets flags to true.
            if ((payload[15] & 0x80) == 0x80)
            {
                protect.DxVolt = true;
            }
            if ((payload[15] & 0x40) == 0x40)
            {
                protect.DsgOC = true;
            }
            if ((payload[15] & 0x20) == 0x20)
            {
                protect.ChgOC = true;
            }
            if ((payload[15] & 0x10) == 0x10)
            {
                protect.Ovrd_Alert = true;
            }
            if ((payload[15] & 0x08) == 0x08)
            {
                protect.BqError = true;
            }
            if ((payload[15] & 0x04) == 0x04)
            {
                protect.CloudLock = true;
            }
            if ((payload[15] & 0x02) == 0x02)
            {
                protect.ICError = true;
            }
            if ((payload[15] & 0x01) == 0x01)
            {
                protect.SCD = true;
            }
            if ((payload[16] & 0x80) == 0x80)
            {
                protect.OCD = true;
            }
            if ((payload[16] & 0x40) == 0x40)
            {
                protect.Sw = true;
            }
            if ((payload[16] & 0x20) == 0x20)
            {
                protect.UV_S = true;
            }
            if ((payload[16] & 0x10) == 0x10)
            {
                protect.OV_S = true;
            }
            if ((payload[16] & 0x08) == 0x08)
            {
                protect.OffLine = true;
            }
            if ((payload[16] & 0x04) == 0x04)
            {
                protect.MOS_INVD = true;
            }
            if ((payload[16] & 0x02) == 0x02)
            {
                protect.UV = true;
            }
            if ((payload[16] & 0x01) == 0x01)
            {
                protect.OV = true;
            }
            data.ProtectStatus = protect;


            //mos status
            if ((payload[17] & 0x01) == 0x01)
            {
                data.ChgMos = true;
            }
            else
            {
                data.ChgMos = false;
            }

            if ((payload[17] & 0x02) == 0x02)
            {
                data.DsgMos = true;
            }
            else
            {
                data.DsgMos = false;
            }

            // Bits 2-3 of byte 17 give a run status of 0 to 3. E.g. 0x2D (0b00101101) yields
            // status 3, charge MOS on, discharge MOS off and SnOk true; bit 7 is not read.
            int status = (payload[17] >> 2) & 0x03;
            data.RunStatus = status;

            //云锁
            if ((payload[17] & 0x10) == 0x10)
            {
                data.CloudLock = 1;
            }

            //sn status
            if ((payload[17] & 0x20) == 0x20)
            {
                data.SnOk = true;
            }

            //load status
            if ((payload[17] & 0x40) == 0x40)
            {
                data.HasLoad = true;
            }

            //temperature sensor
            //read sensor number
            short ntc = (short)(payload[18] & 0xFF);
            data.NtcCount = ntc;
            TempStatus temp = new TempStatus();

            //read sensor temperature value
            int index = 0;
            List<float> temps = new List<float>();
            // Readings are 16-bit values at 19, 21, 23 and so on. The loop stops early if the
            // payload ends, but the offsets below still use ntc, so a cut-off payload then throws.
            for (int i = 0; i < ntc && 20 + index < payload.Length; i++)
            {
                short value = (short)((payload[19 + index] & 0xFF) << 8);
                value |= (short)(payload[20 + index] & 0xFF);
                // The short cast makes raw values from 0x8000 up negative; the float cast before
                // dividing keeps the tenth, e.g. raw 2981 gives 25.0.
                float t = (float)(value - 2731)/10;
                temps.Add(t);
                index += 2;
            }
            temp.TempValues = temps;

            // Two 16-bit counts follow the readings, so their offsets shift with ntc: with three
            // sensors they sit at 25-26 and 27-28, and the temperature status at 29-30.
            short protectCount = (short)((payload[19 + ntc * 2] & 0xFF) << 8);
            protectCount |= (short)(payload[20 + ntc * 2] & 0xFF);
            data.ProtectCount = protectCount;

            short restartCount = (short)((payload[21 + ntc * 2] & 0xFF) << 8);
            restartCount |= (short)(payload[22 + ntc * 2] & 0xFF);
            data.RestartCount = restartCount;

            //get temepreature status
            int tempIndex = 23 + ntc * 2;

            // The status is two bytes, high byte first: all eight bits of the low byte at
            // tempIndex+1 are read, but only bits 0-2 of the high byte at tempIndex.
            if ((payload[tempIndex + 1] & 0x01) == 0x01)
            {
                temp.CellDsgOT = true;
            }
            if ((payload[tempIndex + 1] & 0x02) == 0x02)
            {
                temp.CellChgOT = true;
            }
            if((payload[tempIndex+1] & 0x04) == 0x04)
            {
                temp.CellDsgUT = true;
            }
            if ((payload[tempIndex + 1] & 0x08) == 0x08)
            {
                temp.CellChgUT = true;
            }
            if ((payload[tempIndex + 1] & 0x10) == 0x10)
            {
                temp.MosOT = true;
            }
            if ((payload[tempIndex + 1] & 0x20) == 0x20)
            {
                temp.MosUT = true;
            }
            if ((payload[tempIndex + 1] & 0x40) == 0x40)
            {
                temp.EnvOT = true;
            }
            if ((payload[tempIndex + 1] & 0x80) == 0x80)
            {
                temp.EnvDsgUT = true;
            }
            if ((payload[tempIndex] & 0x01) == 0x01)
            {
                temp.EnvChgUT = true;
            }
            if ((payload[tempIndex] & 0x02) == 0x02)
            {
                temp.InvalidSensor = true;
            }
            if ((payload[tempIndex] & 0x04) == 0x04)
            {
                temp.IsHot = true;
            }

            // Sensor numbers are optional and packed two per byte, high nibble first, in
            // ceil(ntc/2) bytes. start counts the numbers taken, so an odd count skips the last
            // low nibble; e.g. ntc 3 reads two bytes and yields three numbers.
            if (payload.Length > tempIndex + 2)
            {
                tempIndex += 2;
                List<int> tempNo = new List<int>();
                double noBytes = Math.Ceiling((double)ntc / 2);
                int start = 0;
                for (int j = 0; j < noBytes && tempIndex + j < payload.Length; j++)
                {
                    byte tempb = payload[tempIndex + j];
                    tempNo.Add(tempb >> 4);
                    start++;

                    if (start < ntc)
                    {
                        tempNo.Add(tempb & 0x0F);
                        start++;
                    }
                }
                temp.TempNo = tempNo;
            }
            
            data.TempStatus = temp;
            // DataTime is the local clock at decoding, not a value read from the payload.
            data.DataTime = DateTime.Now;
            return data;
        }

        /// <summary>
        /// Decode 0508
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static Response DecodeResp(byte[] payload)
        {
            // Fewer than three bytes returns null, so callers must check for it; for exactly three
            // bytes, RespData is not assigned.
            if (payload.Length < 3)
            {
                return null;
            }
            Response resp = new Response();
            resp.CmdType1 = payload[0]&0xFF;
            resp.CmdType2 = payload[1]&0xFF;
            resp.Result = payload[2]&0xFF;
                
            //response data
            if (payload.Length > 3)
            {
                byte[] respData = new byte[payload.Length - 3];
                for (int i = 0; i < respData.Length; i++)
                {
                    respData[i] = payload[i + 3];
                }
                resp.RespData = respData;
            }

            return resp;
        }

        /// <summary>
        /// 解码0300控制指令
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static Settings DecodeSetting(byte[] payload)
        {
            // Walks a list of entries, each made of a 2-byte big-endian command code and a type
            // byte, followed by a value whose size depends on the type. Type 0 has no value, type
            // 1 has one byte, type 2 a signed 16-bit value, and type 4 a signed 32-bit value.
            // Above 4, the value is a command-specific block: a 6-byte id for command 2, an 8-byte
            // SN for command 7, or 26 characters for command 140. Type 3, an unknown command with
            // a type above 4, or a truncated value stops the walk and keeps the entries read so
            // far. A null payload gives a Settings with no entries.
            Settings settings = new Settings();
            if (payload != null)
            {
                int startIndex = 0;
                // At least three bytes must remain to read an entry header of code and type.
                while (startIndex + 2 < payload.Length)
                {
                    int cmdcode = payload[startIndex] << 8;
                    cmdcode |= (payload[startIndex + 1] & 0xFF);
                    int dataType = (payload[startIndex + 2] & 0xFF);

                    int data = 0;
                    bool isStatus = false;
                    bool decoded = true;
                    if (dataType == 3)
                    {
                        break;
                    }
                    if (dataType == 0)
                    {
                        startIndex += 3;
                        isStatus = true;
                    }
                    if (dataType == 1)
                    {
                        // Each fixed-size type checks that its last byte lies inside the payload,
                        // and a truncated entry ends the walk; e.g. type 4 at offset 10 needs
                        // index 16.
                        if (startIndex + 3 >= payload.Length)
                            break;
                        data = payload[startIndex + 3];
                        startIndex += 4;
                    }
                    if (dataType == 2)
                    {
                        if (startIndex + 4 >= payload.Length)
                            break;
                        // Casting to short makes 0xFFFF decode as -1, while a type-1 value stays
                        // in 0-255 and a type-4 value is a signed 32-bit int.
                        short temp = (short)(payload[startIndex + 3] << 8 |
                                payload[startIndex + 4] & 0xFF);
                        data = temp;
                        startIndex += 5;
                    }
                    if (dataType==4)
                    {
                        if (startIndex + 6 >= payload.Length)
                            break;
                        data = payload[startIndex + 3] << 24;
                        data |= payload[startIndex + 4] << 16;
                        data |= payload[startIndex + 5] << 8;
                        data |= payload[startIndex + 6] & 0xFF;
                        startIndex += 7;
                    }
                    string strData = "";
                    if (dataType > 4)
                    {
                        // For types above 4, startIndex has not moved yet, so each value starts at
                        // startIndex+3, and each case moves past both the header and the value
                        // itself.
                        switch (cmdcode)
                        {
                            case 2:
                                // Commands 2 and 7 need 6 and 8 bytes after the header; when those
                                // bytes fall short, the entry is dropped and the walk stops.
                                if (startIndex + 3 + 6 > payload.Length)
                                {
                                    decoded = false;
                                    break;
                                }
                                byte[] deviceId = new byte[6];
                                for (int i = 0; i < 6; i++)
                                {
                                    deviceId[i] = payload[i + startIndex + 3];
                                }
                                strData = ByteHexUtil.ByteArrayToHexString(deviceId);
                                startIndex += 6 + 3;
                                break;
                            case 7:
                                if (startIndex + 3 + 8 > payload.Length)
                                {
                                    decoded = false;
                                    break;
                                }
                                byte[] sn = new byte[8];
                                for (int i = 0; i < 8; i++)
                                {
                                    sn[i] = payload[i + startIndex + 3];
                                }
                                strData = ByteHexUtil.ByteArrayToHexString(sn);
                                startIndex += 8 + 3;
                                break;
                            case 140:
                                // Command 140 always takes 26 bytes after the header, copying
                                // those present and leaving the rest zero; bytes outside 48-58 and
                                // 64-90 (digits, ':', '@' and 'A'-'Z') are zeroed. Its advance may
                                // pass the end of the payload, which ends the walk.
                                byte[] byteData = new byte[26];

                                int count = Math.Min(Math.Max(payload.Length - startIndex - 3, 0), 26);
                                for (int j = 0; j < count; j++)
                                {
                                    byteData[j] = payload[j + startIndex + 3];
                                    if ((byteData[j] < 48 || byteData[j] > 58) && (byteData[j] < 64 || byteData[j] > 90))
                                    {
                                        byteData[j] = 0;
                                    }
                                }
                                if (count < 26)
                                {
                                    for (int j = count; j < 26; j++)
                                    {
                                        byteData[j] = 0x00;
                                    }
                                }
                                strData = ByteHexUtil.ByteArrayToString(byteData);
                                startIndex += 26 + 3;
                                break;
                            default:
                                decoded = false;
                                break;
                        }
                        // The switch's own break only leaves the switch; this break leaves the
                        // while loop, so no later entries are read.
                        if (!decoded)
                            break;
                    }
                    else
                    {
                        // Type 0 entries store "0" and numeric ones their decimal text; e.g. bytes
                        // 00 05 02 FF FE give command 5 with "-2".
                        if (isStatus)
                            strData = "0";
                        else
                            strData = data.ToString();
                    }

                    settings.Add(new Setting(cmdcode, strData, dataType));
                }
            }
            return settings;
        }
        

        #region  Encode 编码
        public static byte[] EncodeEchoData()
        {
            // Always the same four bytes, 01 00 00 0B, whatever the caller.
            byte[] buffer = new byte[4];
            buffer[0] = 0x01;
            buffer[1] = 0x00;
            buffer[2] = 0x00;
            buffer[3] = 0x0b;
            return buffer;
        }

        public static byte[] EncodeCmdCodes(short[] cmdCodes)
        {
            // Each code becomes two big-endian bytes in order, so {0x0102, 7} gives 01 02 00 07,
            // and -1 gives FF FF; an empty array gives an empty buffer.
            byte[] buffer = new byte[cmdCodes.Length * 2];

            int index = 0;
            for (int i = 0; i < cmdCodes.Length; i++)
            {
                buffer[index] = (byte)(cmdCodes[i] >> 8);
                buffer[index + 1] = (byte)(cmdCodes[i] & 0xFF);
                index += 2;
            }
            return buffer;
        }

        /// <summary>
        /// Builds a 30-byte block of four entries in the layout DecodeSetting reads: device id
        /// (command 2, 6 bytes), today's date (command 5, type 2), SN (command 7, 8 bytes) and
        /// device type (command 6, type 2). Versions 200 and up use two-byte command codes; older
        /// versions use a single byte.
        /// </summary>
        public static byte[] EncodeSnData(License license,int version)
        {
            byte[] buffer = new byte[30];

            //版本2.00及以上的设备
            if (version >= 200)
            {
                buffer[0] = 0;
                buffer[1] = 2;
                buffer[2] = 6;
                byte[] deviceId = ByteHexUtil.HexString2Bytes(license.DeviceId);
                // Array.Copy throws if the converted id has fewer than six bytes.
                Array.Copy(deviceId, 0, buffer, 3, 6);

                buffer[9] = 0;
                buffer[10] = 5;
                buffer[11] = 2;
                int year = DateTime.Now.Year;
                int month = DateTime.Now.Month;
                int day = DateTime.Now.Day;
                // Packs the local date the way DecodeDate unpacks it: year offset 5, month 1 and
                // day 1 give (5<<9)+(1<<5)+1 = 2593, written as 0A 21.
                short date = (short)(((year - 2000) << 9) + (month << 5) + day);
                buffer[12] = (byte)(date >> 8);
                buffer[13] = (byte)(date & 0xFF);

                buffer[14] = 0;
                buffer[15] = 7;
                buffer[16] = 8;
                byte[] sn = ByteHexUtil.HexString2Bytes(license.Sn);

                // When the SN converts to null, its eight bytes stay zero.
                if (sn != null)
                    Array.Copy(sn, 0, buffer, 17, 8);

                buffer[25] = 0;
                buffer[26] = 6;
                buffer[27] = 2;
                // Only the low 16 bits of DeviceType are written, high byte first.
                buffer[28] = (byte)(license.DeviceType >> 8);
                buffer[29] = (byte)(license.DeviceType & 0xFF);
            }
            else
            {
                // With one-byte command codes, each entry is a byte shorter, so the block ends at
                // byte 25 and bytes 26-29 stay zero.
                buffer[0] = 2;
                buffer[1] = 6;
                byte[] deviceId = ByteHexUtil.HexString2Bytes(license.DeviceId);
                Array.Copy(deviceId, 0, buffer, 2, 6);

                buffer[8] = 5;
                buffer[9] = 2;
                int year = DateTime.Now.Year;
                int month = DateTime.Now.Month;
                int day = DateTime.Now.Day;
                short date = (short)(((year - 2000) << 9) + (month << 5) + day);
                buffer[10] = (byte)(date >> 8);
                buffer[11] = (byte)(date & 0xFF);

                buffer[12] = 7;
                buffer[13] = 8;
                byte[] sn = ByteHexUtil.HexString2Bytes(license.Sn);


                if (sn != null)
                    Array.Copy(sn, 0, buffer, 14, 8);

                buffer[22] = 6;
                buffer[23] = 2;
                buffer[24] = (byte)(license.DeviceType >> 8);
                buffer[25] = (byte)(license.DeviceType & 0xFF);
            }
            return buffer;
        }
        
        #endregion
    }
}
