/*
 * Buffers log rows in a synchronised queue and appends them to one UTF-8 file per day under
 * LogDirectory. The static constructor sets the directory and starts a background thread that
 * drains the queue through QueueLogsWrite, which can also be called directly. Both paths share
 * LockQueueLogsWrite, so only one drain runs at a time. GetStreamWriter reuses the day's file, or
 * reopens it when the date changes or after a write failure clears LastDateMark. On opening it
 * writes a block of system information once per run or for a new empty file, and raises
 * LogFileChanged with the path. Dispose aborts the writer thread and closes the file.
 * ClearLogFiles deletes logs untouched for over seven days.
 */
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;

namespace System
{
    /// <summary>
    /// 日志写入帮助类
    /// </summary>
    [CMData("5954")]
    internal static class TraceLogWriteHelper
    {
        /// <summary>
        /// 日志编写路径
        /// </summary>
        internal static string LogDirectory { get; private set; }
        /// <summary>
        /// 最后一次日志日期标记
        /// </summary>
        private static string LastDateMark = null;
        /// <summary>
        /// 日志文件地址
        /// </summary>
        private static string LogFilePath = null;
        /// <summary>
        /// Kept open between drains and replaced only when GetStreamWriter reopens; LogStreamWriter
        /// wraps this stream.
        /// </summary>
        private static FileStream LogFileStream = null;
        private static StreamWriter LogStreamWriter = null;
        /// <summary>
        /// 日志队列
        /// </summary>
        private static System.Collections.Queue QueueLogs = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        /// <summary>
        /// 日志写入线程
        /// </summary>
        private static System.Threading.Thread ThreadTraceLogWrite = null;
        /// <summary>
        /// Serialises QueueLogsWrite between the background thread and direct callers such as
        /// TraceLog.Flush.
        /// </summary>
        private static object LockQueueLogsWrite = new object();
        /// <summary>
        /// 每次运行软件会写入一次软件信息标记
        /// </summary>
        private static bool IsWriterSoftInfoWithAppRun = false;
        /// <summary>
        /// 日志文件地址改变激发事件
        /// </summary>
        internal static event EventHandler LogFileChanged;
        /// <summary>
        /// 构造函数
        /// </summary>
        static TraceLogWriteHelper()
        {
            // Runs on first use of any member, so that first use also starts the writer thread.
            LogDirectory = Path.Combine(DorleNex.KeyValueDatas.AppLocalWorkSit, "Logs");
            ThreadTraceLogWrite = new System.Threading.Thread(new ThreadStart(TraceLogWriteMethod));
            // As a background thread it does not keep the process alive, so rows still queued at
            // exit may be lost unless QueueLogsWrite is called first.
            ThreadTraceLogWrite.IsBackground = true;
            ThreadTraceLogWrite.Start();
        }
        /// <summary>
        /// 日志写入执行方法
        /// </summary>
        internal static void WriteLine(string message)
        {
            // Enqueueing is not done under LockQueueLogsWrite; the queue itself is synchronised.
            // The timestamp is taken at enqueue time, so it records when the call was made, not
            // when the row is written.
            QueueLogs.Enqueue(string.Format("{0}  {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), message));
        }
        private static void TraceLogWriteMethod()
        {
            while (true)
            {
                // QueueLogsWrite swallows its own exceptions, so a write error does not end this
                // loop; only aborting the thread stops it.
                int writerRows = QueueLogsWrite();
                // Sleeps one second when idle and 35 ms while rows keep arriving, so bursts are
                // written quickly without spinning when the log is quiet.
                if (writerRows <= 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    System.Threading.Thread.Sleep(35);
                }
            }
        }
        internal static int QueueLogsWrite()
        {
            int writerRows = 0;
            try
            {
                lock (LockQueueLogsWrite)
                {
                    if (QueueLogs.Count > 0)
                    {
                        StreamWriter sWriter = GetStreamWriter();
                        if (sWriter != null)
                        {
                            // The count is read once, so rows enqueued during this drain wait for
                            // the next pass instead of prolonging this one.
                            int tCount = QueueLogs.Count;
                            for (int zIndex = 0; zIndex < tCount; zIndex++)
                            {
                                object oWriter = QueueLogs.Dequeue();
                                // Null entries are dequeued but neither written nor counted.
                                if (oWriter != null)
                                {
                                    sWriter.WriteLine(oWriter.ToString());
                                    writerRows += 1;
                                }
                            }
                            // Flushes once per batch rather than once per row.
                            sWriter.Flush();
                        }
                    }
                }
            }
            catch
            {
                // 写入失败时下次重新打开日志文件
                LastDateMark = null;
            }
            // Counts only rows written before any failure; rows already dequeued when a write
            // threw are not put back.
            return writerRows;
        }
        private static StreamWriter GetStreamWriter()
        {
            StreamWriter sWriter = null;
            try
            {
                // The yyyyMMdd text changes at local midnight, which triggers a reopen and also
                // names the file Logfile_<yyyyMMdd>.log.
                string p = DateTime.Now.ToString("yyyyMMdd");
                // Also true after a failed write cleared LastDateMark, which closes the stream and
                // reopens the same day's file.
                if (p != LastDateMark)
                {
                    try
                    {
                        if (LogFileStream != null)
                        {
                            LogFileStream.Close();
                            LogFileStream.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    // Clearing LogFilePath forces the open branch below.
                    LogFilePath = null;
                    LogFileStream = null;
                    LogStreamWriter = null;
                }
                if (string.IsNullOrEmpty(LogFilePath))
                {
                    LogFilePath = Path.Combine(LogDirectory, string.Format("Logfile_{0}.log", p));
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    // OpenOrCreate with the position moved to the end appends to an existing file
                    // for the day. FileShare.Read lets others read the log while it is open.
                    LogFileStream = new FileStream(LogFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                    LogFileStream.Position = LogFileStream.Length;
                    LogStreamWriter = new StreamWriter(LogFileStream, Encoding.UTF8);
                    LastDateMark = p;
                    try
                    {
                        //日志文件空创建时才写入软信息  || App单次运行才写入软信息
                        if (LogFileStream.Length == 0 || !IsWriterSoftInfoWithAppRun)  
                        {
                            WriterSoftInfo(LogStreamWriter);
                            // Set even if WriterSoftInfo failed internally, since it swallows its
                            // own errors. Later reopens in the same run write the block only into
                            // a new empty file.
                            IsWriterSoftInfoWithAppRun = true;
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        // The sender is the new log path string, not this class; exceptions thrown
                        // by handlers are swallowed so they cannot stop logging.
                        if (LogFileChanged != null) { LogFileChanged(LogFilePath, new EventArgs()); }
                    }
                    catch
                    {                          
                    }
                 }
                 // Hands back the cached writer when the day is unchanged; stays null if opening
                 // failed.
                 sWriter = LogStreamWriter;
            }
            catch
            {
            }
            return sWriter;
        }
        /// <summary>
        /// 软信息
        /// </summary>
        private static void WriterSoftInfo(StreamWriter sWriter)
        {
            try
            {
                // Keys are padded to 20 characters so the values line up in one column.
                int minSize = 20;
                Dictionary<string, string> rowSits = new Dictionary<string, string>();
                string appExeFilePath = Application.ExecutablePath;
                // The "(UTC+8:00)" suffix is fixed text appended to local time, not read from the
                // machine's time zone.
                rowSits["#Start:"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " (UTC+8:00)";
                rowSits["#Version:"] = System.Diagnostics.FileVersionInfo.GetVersionInfo(appExeFilePath).FileVersion;
                rowSits["#OS:"] = string.Format("{0} ({1}-bit)", Environment.OSVersion.ToString(), (Environment.Is64BitOperatingSystem ? "64" : "32")); 
                try
                {
                    using (ManagementObjectSearcher managementSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor"))
                    using (ManagementObjectCollection mObjs = managementSearcher.Get())
                    foreach (ManagementObject mObj in mObjs)
                    {
                        try
                        {
                            // Pairs the first processor's Name with the logical processor count,
                            // e.g. "<name> * 8" on eight logical processors; break stops after the
                            // first object read successfully.
                            rowSits["#CPU:"] = string.Format("{0} * {1}", mObj.GetPropertyValue("Name"), Environment.ProcessorCount);
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    Process tProcess = System.Diagnostics.Process.GetCurrentProcess();
                    if (tProcess != null)
                    {
                        // The affinity mask is shown in hex: a mask of 15 on four processors gives
                        // "0x0F(4)".
                        rowSits["#PAFP:"] = string.Format("0x{0}({1})", tProcess.ProcessorAffinity.ToString("X2"), Environment.ProcessorCount);
                    }
                }
                catch
                {
                }
                try
                {
                    // The plug-in's file version is recorded only when that executable exists.
                    string httpDumpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns", "HttpDump", "httpdump.exe");
                    if (File.Exists(httpDumpPath))
                    {
                        rowSits["#HttpDump:"] = System.Diagnostics.FileVersionInfo.GetVersionInfo(httpDumpPath).FileVersion;
                    }
                }
                catch
                {
                }
                try
                {
                    // Registry.GetValue returns null when the key is missing, so ToString throws
                    // and the catch skips the row; a missing value under an existing key yields
                    // the empty default.
                    string netFrameVer = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", string.Empty).ToString(); 
                    if (!string.IsNullOrEmpty(netFrameVer)) { rowSits["#DotNet:"] = netFrameVer; }
                }
                catch
                {
                }
                if (!rowSits.ContainsKey("#DotNet:") || string.IsNullOrEmpty(rowSits["#DotNet:"]))
                {
                   // Falls back to the runtime version when the registry lookup failed or came
                   // back empty.
                   rowSits["#DotNet:"] = Environment.Version.ToString();                     
                }
                rowSits["#ProcessBit:"] = (Environment.Is64BitProcess ? "64" : "32"); 
                // The application path is omitted when running from a bin\Debug folder.
                if (appExeFilePath.IndexOf("\\bin\\Debug\\") < 0) { rowSits["#AppPath:"] = appExeFilePath; }
                //writer
                if (sWriter.BaseStream.Position > 0) { sWriter.WriteLine(""); }
                // Each row is the key padded to 20 characters followed by the value, e.g.
                // "#ProcessBit:" plus 8 spaces and then "64"; a blank line is written first when
                // the file already has content.
                foreach (string zKey in rowSits.Keys)
                {
                    sWriter.WriteLine(string.Format("{0}{1}", zKey.PadRight(minSize, ' '), rowSits[zKey]));                         
                }
                // A blank line closes the block before the log rows that follow.
                sWriter.WriteLine("");
                sWriter.Flush();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Null until the first drain opens a file, and again after a date change or write failure
        /// until the next drain reopens one.
        /// </summary>
        internal static string GetLogFileName()
        {
            return LogFilePath;
        }
        internal static void Dispose()
        {
            try
            {
                // Stops the background writer; rows still queued are not written by Dispose.
                if (ThreadTraceLogWrite != null) { ThreadTraceLogWrite.Abort(); }
            }
            catch
            {
            }
            ThreadTraceLogWrite = null;
            try
            {
                if (LogFileStream != null)
                {
                    LogFileStream.Close();
                    LogFileStream.Dispose();
                }
            }
            catch
            {
            }
        }
        internal static void ClearLogFiles()
        {
            try
            {
                ///清理7天前的日志
                string[] getLogFiles = System.IO.Directory.GetFiles(LogDirectory, "*.log");
                // If LogDirectory does not exist, GetFiles throws and the outer catch makes this a
                // no-op.
                if (getLogFiles != null && getLogFiles.Length > 0)
                {
                    FileInfo logFInfo;
                    DateTime logFTime;
                    foreach (string logFPath in getLogFiles)
                    {
                        try
                        {
                            logFInfo = new FileInfo(logFPath);
                            logFTime = logFInfo.CreationTime;
                            // Uses the later of creation and last-write time, so a file still
                            // being appended to is kept even if it was created long ago.
                            if (logFTime < logFInfo.LastWriteTime) { logFTime = logFInfo.LastWriteTime; }
                            // A file last touched 6 days ago survives; one touched 7 days and a
                            // minute ago is deleted, and a file that cannot be deleted is skipped
                            // by the inner catch.
                            if (logFTime.AddDays(7) < DateTime.Now)
                            {
                                File.Delete(logFPath);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
