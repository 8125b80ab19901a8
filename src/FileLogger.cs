/*
 * Writes timestamped log lines to a file through a queue drained by a background thread. Log only
 * formats and enqueues under LogQueueLock. The thread started by the static constructor calls
 * FlushPending, which takes the same lock, gets a writer from GetLogWriter, and writes and flushes
 * the queued lines. GetLogWriter names the file from the current time formatted with a resource
 * format string and opens a new file in append mode whenever that string changes. On the first
 * open in the process, or into an empty file, it writes a header, and it then raises FileOpened.
 * DeleteOldLogs and Stop are separate housekeeping calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[Id("5954")]
internal static class FileLogger {
    /// <summary>
    /// Raised with the new log file path as sender each time GetLogWriter opens a file; changed
    /// only through the compare-and-swap loops below.
    /// </summary>
    private static EventHandler FileOpened;

    private static string LogsDir;

    /// <summary>
    /// Null or empty means GetLogWriter must open a file on its next call.
    /// </summary>
    private static string LogFilePath = null;

    /// <summary>
    /// Formatted time string of the open file; a different value on a later call makes GetLogWriter
    /// switch to a new file.
    /// </summary>
    private static string LogFileDate = null;

    private static FileStream LogFile = null;

    /// <summary>
    /// Wraps LogFile; GetLogWriter replaces both together.
    /// </summary>
    private static StreamWriter LogWriter = null;

    /// <summary>
    /// Holds formatted lines; read and written only under LogQueueLock.
    /// </summary>
    private static Queue LogQueue = new Queue();

    private static Thread WriterThread = null;

    private static object LogQueueLock = new object();

    /// <summary>
    /// Ensures one header per process even when appending to a file that already has content.
    /// </summary>
    private static bool LogStarted = false;

    static FileLogger() {
        // LogsDir is set before the writer thread starts, because its first flush builds the file
        // path from it.
        SetLogsDir(Path.Combine(TempPaths.GetBaseDirectory(), ResourceStrings.GetString(-1624823461)));

        // A background thread does not keep the process alive, so lines still queued at exit are
        // not written unless FlushPending is called first.
        WriterThread = new Thread(new ThreadStart(WriteThreadProc)) {
            IsBackground = true
        };

        WriterThread.Start();
    }

    internal static void AddFileOpened(EventHandler handler) {
        // Lock-free add: combine into a snapshot and publish only if the field still holds that
        // snapshot; otherwise another thread changed it and the loop retries, so no concurrent
        // registration is lost.
        EventHandler prev_value, new_value;

        do {
            prev_value = FileOpened;
            new_value = (EventHandler)Delegate.Combine(prev_value, handler);
        } while (Interlocked.CompareExchange(ref FileOpened, new_value, prev_value) != prev_value);
    }

    internal static void RemoveFileOpened(EventHandler handler) {
        // Same retry loop for removal; removing a handler that is not registered leaves the list
        // unchanged.
        EventHandler prev_value, new_value;

        do {
            prev_value = FileOpened;
            new_value = (EventHandler)Delegate.Remove(prev_value, handler);
        } while (Interlocked.CompareExchange(ref FileOpened, new_value, prev_value) != prev_value);
    }

    internal static string GetLogDirectory() {
        return LogsDir;
    }

    private static void SetLogsDir(string value) {
        LogsDir = value;
    }

    internal static void Log(string s) {
        // The timestamp is taken when the line is queued, not when it reaches the file, and the
        // caller never waits on disk I/O.
        lock (LogQueueLock) {
            LogQueue.Enqueue(string.Format(ResourceStrings.GetString(-1624823456), DateTime.Now.ToString(ResourceStrings.GetString(-1624823439)), s));
        }
    }

    private static void WriteThreadProc() {
        // Never returns: polls every second while idle and every 35 ms after writing lines, so
        // bursts drain quickly. Only Stop ends it.
        while (true) {
            if (FlushPending() <= 0) {
                Thread.Sleep(1000);
            } else {
                Thread.Sleep(35);
            }
        }
    }

    /// <summary>
    /// Flush log to file. Thread-safe.
    /// </summary>
    internal static int FlushPending() {
        // Returns the number of lines written; null entries are dropped without being counted. Any
        // exception is swallowed and the count so far is returned.
        int lines = 0;

        try {
            // Prevent multiple code blocks from accessing at the same time (including Log()).
            lock (LogQueueLock) {
                if (LogQueue.Count > 0) {
                    // If no writer can be obtained, the queue is left untouched and retried on the
                    // next pass.
                    var writer = GetLogWriter();

                    if (writer != null) {
                        // Log takes the same lock, so the count cannot grow during the loop.
                        var count = LogQueue.Count;

                        for (int i = 0; i < count; ++i) {
                            object l = LogQueue.Dequeue();

                            if (l != null) {
                                writer.WriteLine(l.ToString());

                                ++lines;
                            }
                        }

                        // Call Flush after writing all lines, not foreach(s in queue){writer.Write..)}. The latter has a huge impact on performance!
                        writer.Flush();
                    }
                }
            }
        } catch {
        }

        return lines;
    }

    private static StreamWriter GetLogWriter() {
        // Returns null on any failure, so FlushPending keeps its queue.
        StreamWriter ret = null;

        try {
            string now = DateTime.Now.ToString(ResourceStrings.GetString(-1624823405));

            // On the first call LogFileDate is null, so this branch always runs; with no open file
            // there is nothing to close.
            if (now != LogFileDate) {
                try {
                    if (LogFile != null) {
                        LogFile.Close();
                        LogFile.Dispose();
                    }
                } catch {
                }

                LogFilePath = null;
                LogFile = null;
                LogWriter = null;
            }

            if (string.IsNullOrEmpty(LogFilePath)) {
                // LogFileDate is assigned only after the stream and writer exist, so if opening
                // fails, the next call resets and tries again.
                LogFilePath = Path.Combine(GetLogDirectory(), string.Format(ResourceStrings.GetString(-1624823388), now));

                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));

                // OpenOrCreate plus seeking to the end appends to an existing file; FileShare.Read
                // lets other processes read it while it is open.
                LogFile = new FileStream(LogFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);

                LogFile.Position = LogFile.Length;
                LogWriter = new StreamWriter(LogFile, Encoding.UTF8);
                LogFileDate = now;

                try {
                    // Example: a restart appends to a non-empty file and still gets a header
                    // because LogStarted is false; a later switch to another non-empty file in the
                    // same process gets none.
                    if (LogFile.Length == 0 || !LogStarted) {
                        WriteLogHeader(LogWriter);

                        LogStarted = true;
                    }
                } catch {
                }

                try {
                    // A throwing handler is ignored so logging continues.
                    if (FileOpened != null) {
                        FileOpened(LogFilePath, new EventArgs());
                    }
                } catch {
                }
            }

            ret = LogWriter;
        } catch {
        }

        return ret;
    }

    /// <summary>
    /// Collects labelled values in a dictionary and writes them as aligned lines. Each optional
    /// probe has its own try block, so a failure only drops that entry.
    /// </summary>
    private static void WriteLogHeader(StreamWriter writer) {
        try {
            Dictionary<string, string> hdr = new Dictionary<string, string>();
            string exePath = Application.ExecutablePath;
            // Labels are padded with spaces to 20 characters so values line up; longer labels are
            // not cut.
            int fieldWidth = 20;

            hdr[ResourceStrings.GetString(-1624823362)] = DateTime.Now.ToString(ResourceStrings.GetString(-1624823360)) + ResourceStrings.GetString(-1624823326);

            hdr[ResourceStrings.GetString(-1624823312)] = FileVersionInfo.GetVersionInfo(exePath).FileVersion;

            hdr[ResourceStrings.GetString(-1624823808)] = string.Format(ResourceStrings.GetString(-1624823787), Environment.OSVersion.ToString(), (Environment.Is64BitOperatingSystem ? ResourceStrings.GetString(-1624823768) : ResourceStrings.GetString(-1624823775)));

            try {
                // Only the first WMI result that can be read is used; the break ends the loop
                // after it.
                using (var searcher = new ManagementObjectSearcher(ResourceStrings.GetString(-1624823745), ResourceStrings.GetString(-1624823730)))
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject result in results) {
                    try {
                        hdr[ResourceStrings.GetString(-1624823702)] = string.Format(ResourceStrings.GetString(-1624823682), result.GetPropertyValue(ResourceStrings.GetString(-1624819503)), Environment.ProcessorCount);

                        break;
                    } catch {
                    }
                }
            } catch {
            }

            try {
                var proc = Process.GetCurrentProcess();

                if (proc != null) {
                    hdr[ResourceStrings.GetString(-1624823666)] = string.Format(ResourceStrings.GetString(-1624823663), proc.ProcessorAffinity.ToString(ResourceStrings.GetString(-1624824259)), Environment.ProcessorCount);
                }
            } catch {
            }

            try {
                var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.GetString(-1624823648), ResourceStrings.GetString(-1624823630), ResourceStrings.GetString(-1624823613));

                if (File.Exists(assemblyPath)) {
                    hdr[ResourceStrings.GetString(-1624823600)] = FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
                }
            } catch {
            }

            try {
                // Registry.GetValue returns null when the key is missing, so ToString throws here
                // and the fallback below applies.
                hdr[ResourceStrings.GetString(-1624823569)] = Registry.GetValue(ResourceStrings.GetString(-1624819265), ResourceStrings.GetString(-1624819709), string.Empty).ToString();
            } catch {
            }

            // Falls back to the running CLR version when the registry value is missing or empty.
            if (!hdr.ContainsKey(ResourceStrings.GetString(-1624823569)) || string.IsNullOrEmpty(hdr[ResourceStrings.GetString(-1624823569)])) {
                hdr[ResourceStrings.GetString(-1624823569)] = Environment.Version.ToString();
            }

            hdr[ResourceStrings.GetString(-1624823568)] = Environment.Is64BitProcess ? ResourceStrings.GetString(-1624823768) : ResourceStrings.GetString(-1624823775);

            // The executable path is listed only when it does not contain a resource substring.
            if (exePath.IndexOf(ResourceStrings.GetString(-1624823027)) < 0) {
                hdr[ResourceStrings.GetString(-1624823013)] = exePath;
            }

            // When appending, a blank line separates the header from earlier content.
            if (writer.BaseStream.Position > 0) {
                writer.WriteLine(string.Empty);
            }

            foreach (var k in hdr.Keys) {
                writer.WriteLine(string.Format(ResourceStrings.GetString(-1624822997), k.PadRight(fieldWidth, ' '), hdr[k]));
            }

            writer.WriteLine(string.Empty);
            // Flushed at once so the header reaches disk even before any line is queued.
            writer.Flush();
        } catch {
        }
    }

    /// <summary>
    /// Null before the first file is opened.
    /// </summary>
    internal static string GetCurrentFilePath() {
        return LogFilePath;
    }

    /// <summary>
    /// Aborts the writer thread and closes the file; lines still queued are not written here.
    /// </summary>
    internal static void Stop() {
        try {
            if (WriterThread != null) {
                WriterThread.Abort();
            }
        } catch {
        }

        WriterThread = null;

        try {
            if (LogFile != null) {
                LogFile.Close();
                LogFile.Dispose();
            }
        } catch {
        }
    }

    internal static void DeleteOldLogs() {
        try {
            // Each file's age is the later of its creation and last write times. Example: last
            // written eight days ago means that time plus seven days is already past, so the file
            // is deleted. A file that cannot be read or deleted is skipped.
            string[] files = Directory.GetFiles(GetLogDirectory(), ResourceStrings.GetString(-1624822978));

            if (files != null && files.Length > 0) {
                foreach (var f in files) {
                    try {
                        FileInfo fi = new FileInfo(f);
                        DateTime latestTime = fi.CreationTime;

                        if (latestTime < fi.LastWriteTime) {
                            latestTime = fi.LastWriteTime;
                        }

                        // Remove logs older than one week
                        if (latestTime.AddDays(7) < DateTime.Now) {
                            File.Delete(f);
                        }
                    } catch {
                    }
                }
            }
        } catch {
        }
    }
}
