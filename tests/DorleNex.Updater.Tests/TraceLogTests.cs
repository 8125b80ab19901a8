/*
 * Checks TraceLog rows: the CMData and AMData IDs appear padded to four digits, Fail adds one to
 * three '!' marks by level, and multi-line text is joined. Rows written at once from four threads
 * must all arrive. Rows are found by a per-run GUID tag in the day's log under the work directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace DorleNex.Updater.Tests
{
    [CMData("0042")]
    public class TraceLogTests
    {
        [Fact]
        [AMData("17")]
        public void RowsCarryTheIdsAndLevelMarksAndReachTheDailyLog()
        {
            string tag = Guid.NewGuid().ToString("N");
            TraceLog.WriteLine(tag + " plain");
            TraceLog.Fail(tag + " zero", 0);
            TraceLog.Fail(tag + " one", 1);
            TraceLog.Fail(tag + " two", 2);
            // Level 5 still gives three marks, and the newline is removed, so the row stays on one
            // line as "manylines".
            TraceLog.Fail(tag + " many" + Environment.NewLine + "lines", 5);
            // Called before reading, because the log is written by a separate writer.
            TraceLog.Flush();

            string[] lines = ReadTodaysLog().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Substring(25) skips a fixed-width leading prefix, so rows compare from the class ID
            // onward.
            string[] rows = lines.Where(l => l.Contains(tag)).Select(l => l.Substring(25)).ToArray();
            // Level 0 adds no mark and level 1 adds one; plain WriteLine uses S0 instead of G1.
            Assert.Equal(new[]
            {
                "0042  0017 S0   " + tag + " plain",
                "0042  0017 G1   " + tag + " zero",
                "0042  0017 G1!  " + tag + " one",
                "0042  0017 G1!! " + tag + " two",
                "0042  0017 G1!!!" + tag + " manylines"
            }, rows);
            // A #Start: header must come before the first tagged row.
            Assert.True(Array.FindIndex(lines, l => l.StartsWith("#Start:")) < Array.FindIndex(lines, l => l.Contains(tag)));
            Assert.Equal("0042", typeof(TraceLogTests).GetCustomAttribute<CMDataAttribute>().GetValue());
        }

        [Fact]
        public void RowsFromSeveralThreadsAtOnceAreAllWritten()
        {
            string tag = Guid.NewGuid().ToString("N");
            Parallel.For(0, 4, thread =>
            {
                // 4 threads × 20000 rows = 80000 tagged rows, all expected with none lost.
                for (int row = 0; row < 20000; row++) { TraceLogWriteHelper.WriteLine(tag); }
            });
            TraceLog.Flush();
            // Splitting on '\n' also suits CRLF text, since only Contains is checked.
            Assert.Equal(80000, ReadTodaysLog().Split('\n').Count(l => l.Contains(tag)));
        }

        /// <summary>
        /// 当天的日志文件全文；写入线程仍打开着它
        /// </summary>
        private static string ReadTodaysLog()
        {
            string path = Path.Combine(Sandbox.WorkDir, "Logs", string.Format("Logfile_{0:yyyyMMdd}.log", DateTime.Now));
            // FileShare.ReadWrite is needed because the writer still holds the file open for
            // writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
