/*
 * Writes BMS snapshots to text files of comma-separated rows, on a timer. Incoming messages go
 * through Msg, which keeps the latest BmsData, BmsVoltsData and Settings payloads. Every gap
 * seconds after Start, the timer callback builds one DataRecord row, but only once both data
 * payloads exist and both carry a new DataTime since the last row. It buffers the row in cache and
 * raises OutputProgressHandler. SaveCache appends buffered rows to the current file in small
 * batches, and every 5000 rows a new timestamped file begins with a header line. Stop flushes what
 * is left and disposes the timer; cache is touched under lockObj because Elapsed runs on
 * thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrariZa.Ptcl;
using System.Timers;
using BrariZa.System;
using System.IO;
using NLog;
namespace BrariZa.Handler
{
    /// <summary>
    /// Carries the running row count and the two payloads that produced the latest row.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    { 
        public int Total { get; set; }
        public BmsData BDD { get; set; }
        public BmsVoltsData BIDD { get; set; }
    }
    /// <summary>
    /// One output row; columns follow the same order as GetHeaderStr.
    /// </summary>
    public class DataRecord
    {
        /// <summary>
        /// Slots default to "-" so a pack with fewer than 5 sensors or 25 cells still fills every
        /// column.
        /// </summary>
        public DataRecord()
        {
            Temp = new string[] { "-", "-", "-", "-", "-" };
            Volts = new string[] { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
        }
        public int Id { get; set; }
        public string BmsId { get; set; }
        public string PackVolt { get; set; }
        public string Current { get; set; }
        public string Soc { get; set; }
        public string[] Temp { get; set; }
        public string[] Volts { get; set; }
        public string Time { get; set; }
        public string DsgCap { get; set; }
        public string ChgCap { get; set; }
        /// <summary>
        /// Joins the fields with commas and leaves no comma after the 25th voltage; Temp needs at
        /// least 5 entries and Volts at least 25.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Time + ",");
            sb.Append(Id.ToString() + ",");
            sb.Append(BmsId + ",");
            sb.Append(PackVolt + ",");
            sb.Append(Current + ",");
            sb.Append(Soc + ",");
            sb.Append(DsgCap + ",");
            sb.Append(ChgCap + ",");
            for (int i = 0; i < 5; i++)
            {
                sb.Append(Temp[i] + ",");
            }
            for (int i = 0; i < 25; i++)
            {
                if (i == 24)
                {
                    sb.Append(Volts[i]);
                }
                else
                {
                    sb.Append(Volts[i] + ",");
                }
            }
            return sb.ToString();
        }
        public string GetHeaderStr()
        {
            return "Time,NO,DevId,Volt(V),Current(A),SOC(%),DsgCap(Ah),ChgCap(Ah),Temp1,Temp2,Temp3,Temp4,Temp5,V1,V2,V3,V4,V5,V6,V7,V8,V9,V10,V11,V12,V13,V14,V15,V16,V17,V18,V19,V20,V21,V22,V23,V24,V25";
        }
    }
    public class BmsDataOutputHandler
    {

        private global::System.Timers.Timer timer;
        /// <summary>
        /// Count of rows produced since this instance was created; it drives file rotation and is
        /// not reset when a new file starts.
        /// </summary>
        int CurrentNum = 0;
        /// <summary>
        /// Null until the first row, which is what triggers creation of the first file.
        /// </summary>
        string filePath = null;
        /// <summary>
        /// Lines waiting to be appended to filePath; a header line is queued here like any row.
        /// </summary>
        List<string> cache = new List<string>();
        Object lockObj = new Object();
        public BmsData BDD { get; set; }
        public BmsVoltsData BIDD { get; set; }
        public Settings Settings { get; set; }
        private BmsData _lastBdd = null;
        private BmsVoltsData _lastBidd = null;
        private EvbebexMsg msg = null;
        private String outFile = "";
        /// <summary>
        /// Suffix added to the file name so that two files started within the same second get
        /// different names.
        /// </summary>
        private int cnt = 0;
        /// <summary>
        /// Routes each payload by its type into BDD, BIDD or Settings; a payload of any other type
        /// leaves all three as they were, though msg itself is still replaced.
        /// </summary>
        public EvbebexMsg Msg { 
            get
            {
                return msg;
            }
            set {
                msg = value;
                if (msg != null) { 
                    if (msg.Payload is BmsData)
                    {
                        BDD = (BmsData)msg.Payload;
                    }
                    if (msg.Payload is BmsVoltsData) {
                        BIDD = (BmsVoltsData)msg.Payload;
                    }
                    if (msg.Payload is Settings) {
                        Settings = (Settings)msg.Payload;
                    }
                }
            }
        }
        protected Logger logger = LogManager.GetCurrentClassLogger();
        public bool Started{set;get;}
        public delegate void OutputEventHandler(object sender, ProgressEventArgs e);
        public event OutputEventHandler OutputProgressHandler;

        /// <summary>
        /// gap is in seconds: 2 gives an Interval of 2000 ms.
        /// </summary>
        public void Start(double gap) {
            timer = new global::System.Timers.Timer();
            timer.Enabled = true;
            timer.Interval = gap * 1000;
            timer.Start();
            Started = true;
            timer.Elapsed += new ElapsedEventHandler((sender, args) => {
                // Nothing is written until both a BmsData and a BmsVoltsData have been received.
                if (BDD == null || BIDD == null) {
                    return;
                }
                else {
                    // If either payload has the same DataTime as the one last written, the tick is
                    // skipped, so each row needs fresh data of both kinds.
                    if (_lastBdd != null && _lastBidd != null) { 
                        if((BDD.DataTime - _lastBdd.DataTime).TotalMilliseconds == 0) {
                            return;
                        }else if((BIDD.DataTime-_lastBidd.DataTime).TotalMilliseconds == 0){
                            return;
                        }
                    }
                    StringBuilder content = new StringBuilder();
                    DataRecord record = new DataRecord();
                    // Starts a file on the first row and again when CurrentNum reaches 5000, 10000
                    // and so on. Rows still queued for the old file are flushed before filePath
                    // changes.
                    if (filePath == null || (CurrentNum != 0 && CurrentNum % 5000 == 0))
                    {
                        if (filePath != null)
                        {
                            SaveCache();
                        }
                        // Example name: a timestamp of yyyyMMddHHmmss, then "_" and the file
                        // count, inside DataPath.
                        outFile = DateTime.Now.ToString("yyyyMMddHHmmss")+"_"+cnt.ToString();
                        filePath = SystemConfig.Ins().DataPath + "//Evbebex_Bms_" + outFile + ".txt";
                        lock (lockObj)
                        {
                            cache.Add(record.GetHeaderStr());
                        }
                        cnt++;
                    }
                    if (msg != null)
                    {
                        float val = 0;
                        // Id keeps counting across files, so the first row of the second file has
                        // Id 5000.
                        record.Id = CurrentNum;
                        // The identifier comes from the most recent message of any payload type,
                        // not necessarily the one that carried BDD.
                        record.BmsId = msg.Identifier;
                        // Volt and SOC are in hundredths: Volt 5312 is written as "53.12". Current
                        // is in mA.
                        val = BDD.Volt / 100f;
                        record.PackVolt = val.ToString("F2");
                        val = BDD.Electric / 1000f;
                        record.Current = val.ToString("F2");
                        val = BDD.Soc / 100f;
                        record.Soc = val.ToString("F2");
                        int idx = 0;
                        
                        // Nonzero cell voltages are packed from the front. A zero in the middle
                        // shifts later cells one column left, and at most 25 fit.
                        foreach (int v in BIDD.Volt) {
                            if (v != 0)
                            {
                                record.Volts[idx] = v.ToString();
                                idx++;
                            }
                        }
                        idx = 0;
                        if (BDD.TempStatus != null)
                        {
                            TempStatus ts = BDD.TempStatus;
                            // Takes the first NtcCount readings, formatted with one decimal; Temp
                            // has room for 5.
                            if (BDD.NtcCount > 0)
                            {
                                for (int i = 0; i < BDD.NtcCount; i++)
                                {
                                    float tempVal = ts.TempValues[i];
                                    record.Temp[idx] = tempVal.ToString("f1");
                                    idx++;
                                }
                            }
                        }
                        if (Settings != null)
                        {
                            String dsgCapStr = "0";
                            String chgCapStr = "0";
                            // The values of setting codes 25 and 27 are integers in thousandths:
                            // 12345 is written as "12.345". For code 25 the minus sign is removed,
                            // so -12345 is also written as "12.345". If a code is absent, its
                            // column is left empty.
                            Setting dsgCap = Settings.Get(25);
                            if (dsgCap != null)
                            {
                                int dcVal = int.Parse(dsgCap.Value);
                                dsgCapStr = ((float)dcVal / 1000).ToString("f3").Replace("-","");
                                record.DsgCap = dsgCapStr;
                            }
                            Setting chgCap = Settings.Get(27);
                            if (chgCap != null)
                            {
                                int ccVal = int.Parse(chgCap.Value);
                                chgCapStr = ((float)ccVal / 1000).ToString("f3");
                                record.ChgCap = chgCapStr;
                            }
                        }
                        record.Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        content.Append(record.ToString());
                        // The check happens before the new row is added: when 10 lines are queued
                        // they are appended first, and the new row starts the next batch.
                        if (cache.Count >= 10)
                        {
                            SaveCache();
                        }
                        lock (lockObj)
                        {
                            cache.Add(content.ToString());
                        }

                        CurrentNum++;
                        _lastBdd = BDD;
                        _lastBidd = BIDD;
                        // Total equals the number of rows produced so far, including this one.
                        ProgressEventArgs progress = new ProgressEventArgs();
                        progress.Total = CurrentNum;
                        progress.BDD = BDD;
                        progress.BIDD = BIDD;
                        OutputProgressHandler.Invoke(this, progress);
                    }
                }
            });
        }

        /// <summary>
        /// The cache is flushed before the timer stops. If no row was ever produced, filePath is
        /// null; SaveCache then logs the failure and still clears the cache.
        /// </summary>
        public void Stop() {
            SaveCache();
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            Started = false;
        }

        /// <summary>
        /// Appends every queued line to filePath, then clears the queue even when the write fails.
        /// Lines from a failed write are lost, and only the exception is logged.
        /// </summary>
        public void SaveCache()
        {
            lock (lockObj)
            {
                try
                {
                    FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write);
                    fileStream.Position = fileStream.Length;
                    StreamWriter writer = new StreamWriter(fileStream);
                    foreach (String s in cache)
                    {
                        writer.WriteLine(s);
                    }
                    writer.Flush();
                    writer.Dispose();
                    fileStream.Dispose();
                    fileStream = null;
                }
                catch (Exception ex)
                {
                    logger.Error("Save Cache Error:{" + ex.ToString() + "}");
                }
                finally
                {
                    cache.Clear();
                }
            }
        }
    }
}
