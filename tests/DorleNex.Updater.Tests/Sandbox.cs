/*
 * Test harness. Sandbox points the updater's work directory into the test output folder, runs
 * MainFormNew on its own STA thread while watching its message label, and deletes files an update
 * leaves behind. StandIn publishes a release by running a Python server script, and it kills the
 * script and deletes its folder when disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

// 窗口、更新服务器替身与工作目录在整个进程中只有一份，测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorleNex.Updater.Tests
{
    /// <summary>
    /// 测试环境：工作目录放在测试自己的目录下，更新文件落在程序目录（测试输出目录）
    /// </summary>
    internal static class Sandbox
    {
        internal static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        static Sandbox()
        {
            // KeyValueDatas 读取 LocalApplicationData 之前设置，使工作目录位于测试目录中
            string dataHome = Path.Combine(BaseDir, "test-work");
            // Each run starts with an empty work directory, so logs and Temp files from earlier
            // runs cannot affect the assertions.
            if (Directory.Exists(dataHome)) { Directory.Delete(dataHome, true); }
            // On Unix, .NET derives LocalApplicationData from XDG_DATA_HOME; this runs when
            // Sandbox is first used.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        internal static string WorkDir
        {
            // Read through KeyValueDatas, so tests see the same directory the updater uses.
            get { return KeyValueDatas.AppLocalWorkSit; }
        }

        internal static string InBase(string relativePath)
        {
            return Path.Combine(BaseDir, relativePath);
        }

        /// <summary>
        /// 以 Application.Run 运行 MainFormNew；提示失败时窗口不会自行关闭，由测试关闭。返回窗口是否自行关闭与最后的提示文字
        /// </summary>
        internal static Tuple<bool, string> RunWindow(string[] args)
        {
            // form, the flag and lastText are shared with the UI thread; form is assigned before
            // Shown can fire, so it is non-null once ready is set.
            MainFormNew form = null;
            bool closedByTest = false;
            string lastText = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new MainFormNew(args);
                form.Shown += (s, e) => ready.Set();
                Application.Run(form);
            });
            // WinForms needs an STA thread for its message loop; Application.Run returns when the
            // form closes, which ends the thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits up to 20 seconds for Shown before touching the form.
            Assert.True(ready.Wait(TimeSpan.FromSeconds(20)), "window did not open");
            // The form must hold exactly one Label directly in Controls, or Single throws.
            Label label = form.Controls.OfType<Label>().Single();
            DateTime deadline = DateTime.Now.AddSeconds(40);
            // Polls every 100 ms for at most 40 seconds and stops as soon as the UI thread ends.
            while (thread.IsAlive && DateTime.Now < deadline)
            {
                // Label text is read on the UI thread through Invoke; the catch covers a form that
                // closes between the IsAlive check and the call.
                try { lastText = (string)form.Invoke(new Func<string>(() => label.Text)); }
                catch (Exception) { }
                // Any text containing the failure word makes the test close the window and records
                // that it did not close by itself.
                if (lastText != null && lastText.Contains("失败"))
                {
                    closedByTest = true;
                    form.Invoke(new MethodInvoker(form.Close));
                }
                thread.Join(100);
            }
            // A window still open after the deadline fails the test and reports the last text
            // seen.
            Assert.False(thread.IsAlive, "window still open: " + lastText);
            // Item1 is true only when the window closed without the test's help.
            return Tuple.Create(!closedByTest, lastText);
        }

        /// <summary>
        /// 删除更新写入程序目录与工作目录的文件
        /// </summary>
        internal static void Remove(params string[] relativePaths)
        {
            // The work Temp folder is always added, so every call also clears temporary downloads;
            // paths that are neither a file nor a folder are skipped.
            foreach (string path in relativePaths.Select(InBase).Concat(new[] { Path.Combine(WorkDir, "Temp") }))
            {
                if (File.Exists(path)) { File.Delete(path); }
                else if (Directory.Exists(path)) { Directory.Delete(path, true); }
            }
        }
    }

    /// <summary>
    /// 运行 stubs/update_server.py 发布一个版本，测试结束时停止并删除其目录
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each instance its own release folder.
        /// </summary>
        private readonly string root;
        private readonly Process process;

        internal string Version { get; private set; }

        /// <param name="files">相对路径 -> 内容，子文件夹即 Site</param>
        internal StandIn(string version, IDictionary<string, string> files, string[] ziped = null, string[] zipAndEncrypted = null)
        {
            this.Version = version;
            this.root = Path.Combine(Sandbox.BaseDir, "test-release-" + Guid.NewGuid().ToString("N"));
            foreach (var file in files)
            {
                // Keys may hold a subfolder, so JobSite/job-site.txt is written to
                // release/files/JobSite.
                string path = Path.Combine(this.root, "release", "files", file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }
            // Quotes each name for a JSON array, so {"job-zip.txt"} becomes "\"job-zip.txt\"";
            // null gives an empty array.
            string Quoted(string[] names) => string.Join(",", (names ?? new string[0]).Select(n => "\"" + n + "\""));
            // Doubled braces escape string.Format; the JSON gives the version, an executable to
            // kill automatically as a conflicting process, and the names to zip or zip with a
            // password.
            File.WriteAllText(Path.Combine(this.root, "release", "release.json"), string.Format(
                "{{\"Name\": \"test\", \"Version\": \"{0}\", \"ConflictProcess\": {{\"BKLiveREC.exe\": \"AutoKill\"}}, \"Ziped\": [{1}], \"ZipAndEncrypted\": [{2}]}}",
                version, Quoted(ziped), Quoted(zipAndEncrypted)));

            string repo = Sandbox.BaseDir;
            // Climbs parent folders until one holds the script; TrimEnd('/') makes
            // GetDirectoryName go up a level instead of only removing a trailing separator.
            while (!File.Exists(Path.Combine(repo, "stubs", "update_server.py"))) { repo = Path.GetDirectoryName(repo.TrimEnd('/')); }
            // The script reads the release folder and writes the published tree to the folder that
            // Published("") returns.
            var info = new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" --out \"{2}\"",
                Path.Combine(repo, "stubs", "update_server.py"), Path.Combine(this.root, "release"), this.Published("")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            this.process = Process.Start(info);
            var errors = new System.Text.StringBuilder();
            // stderr arrives on other threads, so it is collected under a lock and reported if
            // start-up fails.
            this.process.ErrorDataReceived += (s, e) => { lock (errors) { errors.AppendLine(e.Data); } };
            this.process.BeginErrorReadLine();
            // The first stdout line signals readiness; a null line means the process ended before
            // it was ready.
            var line = this.process.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(20)) || line.Result == null)
            {
                // Disposes before failing, so the process and the folder do not outlive a failed
                // constructor.
                this.Dispose();
                Assert.Fail("update server stand-in did not start: " + errors);
            }
        }

        /// <summary>
        /// 服务器所发布目录中的路径，如 "BKLiveREC/LastVersion.xml"
        /// </summary>
        internal string Published(string relativePath)
        {
            return Path.Combine(this.root, "out", relativePath);
        }

        internal string FilesXml
        {
            // Each version's file list is published under out, in the version's folder, as
            // Files.xml.
            get { return this.Published("BKLiveREC/" + this.Version + "/Files.xml"); }
        }

        /// <summary>
        /// Loads, edits and saves in place; tests edit published files after the server has started
        /// and expect the change to be served.
        /// </summary>
        internal void EditXml(string path, Action<XDocument> edit)
        {
            XDocument doc = XDocument.Load(path);
            edit(doc);
            doc.Save(path);
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the process has already exited; the folder
            // is deleted anyway.
            try { this.process.Kill(); this.process.WaitForExit(5000); }
            catch (InvalidOperationException) { }
            Directory.Delete(this.root, true);
        }
    }
}
