/*
 * Runs the updater window, which fetches an update or repair manifest and replaces local files
 * under the application base directory with verified downloads. Loading the form starts a
 * background thread in CheckAndUpdateMethod, and that thread drives the whole sequence: look up
 * the version, fetch the file list, queue files whose MD5 differs, download and verify each one,
 * stop matching processes, then move the files into place. Every UI change goes through
 * ShowLoadingMsgView or ShowMsgAndClose, which marshal onto the UI thread. IsRepairModel, set by a
 * "-repair" start argument, only switches the messages, the title and the version lookup mode.
 */
namespace DorleNex.Updater
{
    using Ionic.Zip;
    using DorleNex.Updater.Entitys;
    using MyTools.Utilitys;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Small fixed-size, topmost window showing a spinner and one status label while the update
    /// thread works.
    /// </summary>
    internal class MainFormNew : Form
    {
        /// <summary>
        /// Cache for IsRepairModel; once set to true it is never reset.
        /// </summary>
        private bool _IsRepairModel;
        private IContainer components;
        private Label lb_WaitMsg;
        private PictureBox picBox_Loading;

        /// <summary>
        /// Args are stored before IsRepairModel is read, because the property scans startArgs; in
        /// repair mode the designer title is then replaced.
        /// </summary>
        internal MainFormNew(string[] args = null)
        {
            this.InitializeComponent();
            this.startArgs = args;
            if (this.IsRepairModel)
            {
                base.Text = "播客录播助手 - 修复向导";
            }
        }

        /// <summary>
        /// Worker body run on the background thread started in MainFormNew_Load. It returns early
        /// at each terminal outcome, and most of those close the form after three seconds. The
        /// download-failure and apply-failure outcomes instead leave a text-only message and keep
        /// the window open. Any exception thrown outside the inner per-file catches lands in the
        /// outer catch, which closes the form.
        /// </summary>
        private void CheckAndUpdateMethod()
        {
            // Progress marker: it becomes 1 once the manifest request is made and 200 on full
            // success, but only the fallthrough after the try block reads it.
            int stage = 0;
            try
            {
                // Short pauses before each phase let the previous status text stay visible for a
                // moment.
                Thread.Sleep(320);
                if (this.IsRepairModel)
                {
                    this.ShowLoadingMsgView("正在查找可用于修复版本 ...", false);
                }
                else
                {
                    this.ShowLoadingMsgView("正在查找新版本 ...", false);
                }
                // In repair mode the helper is asked for a version usable for repair; a null
                // result means nothing to install, so the form closes.
                UpdateUnitEntity newVersion = UpdateHelper.GetNewVersion(this.IsRepairModel);
                if (newVersion == null)
                {
                    if (this.IsRepairModel)
                    {
                        this.ShowMsgAndClose("", 3000);
                    }
                    else
                    {
                        this.ShowMsgAndClose("", 3000);
                    }
                    return;
                }
                Thread.Sleep(240);
                if (this.IsRepairModel)
                {
                    this.ShowLoadingMsgView("正在接收修复文件列表 ...", false);
                }
                else
                {
                    this.ShowLoadingMsgView("正在接收下载文件列表 ...", false);
                }
                stage = 1;
                // The "ffff" format gives the ten-thousandths of the current second, so a time of
                // 12:00:00.1234 yields "manifest?t=1234". The request URL therefore usually
                // differs between runs. A null result skips the whole block and reaches the
                // fallthrough after the try.
                VersionFilesEntity versionFiles = UpdateHelper.GetVersionFiles(string.Format("{0}?t={1}", newVersion.FilesManifest, DateTime.Now.ToString("ffff")));
                if (versionFiles != null)
                {
                    List<UpdateFilesGroupEntity> pendingGroups = new List<UpdateFilesGroupEntity>();
                    // Groups whose IncompatibleVersions check reports a conflict are skipped
                    // entirely. Each kept group is copied into a new entity that holds only the
                    // files needing download.
                    foreach (UpdateFilesGroupEntity updateFilesGroupEntity in versionFiles.FileGroups)
                    {
                        if ((updateFilesGroupEntity.IncompatibleVersions == null) || !updateFilesGroupEntity.IncompatibleVersions.IsHasIncompatibleVersions())
                        {
                            UpdateFilesGroupEntity pendingGroup = new UpdateFilesGroupEntity
                            {
                                Site = updateFilesGroupEntity.Site,
                                IncompatibleVersions = updateFilesGroupEntity.IncompatibleVersions
                            };
                            foreach (UpdateFileEntity updateFileEntity in updateFilesGroupEntity.Files)
                            {
                                // Site is made relative and backslashed, e.g. "/plugins/x/"
                                // becomes "plugins\x", so Path.Combine does not treat it as
                                // rooted.
                                string directoryName = updateFilesGroupEntity.Site.Trim(new char[] { '/', '\\' }).Replace("/", @"\");
                                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName, updateFileEntity.Name);
                                // Entries whose Site or Name would resolve outside the base
                                // directory, such as a Name of "..\..\x.dll", are silently left
                                // out.
                                if (!IsInsideBaseDirectory(path))
                                {
                                    continue;
                                }
                                if (File.Exists(path))
                                {
                                    string hash = HashCodeHelper.GetMd5ForFile(path);
                                    // A file is queued when it is missing, when hashing yields
                                    // nothing, or when its MD5 differs case-insensitively from the
                                    // manifest hash.
                                    if (string.IsNullOrEmpty(hash) || (hash.ToLower() != updateFileEntity.Hash.ToLower()))
                                    {
                                        pendingGroup.Files.Add(updateFileEntity);
                                    }
                                }
                                else
                                {
                                    pendingGroup.Files.Add(updateFileEntity);
                                }
                            }
                            // Groups where every file is already current are dropped, so an empty
                            // pendingGroups means the install is up to date.
                            if (pendingGroup.Files.Count > 0)
                            {
                                pendingGroups.Add(pendingGroup);
                            }
                        }
                    }
                    if (pendingGroups.Count > 0)
                    {
                        if (this.IsRepairModel)
                        {
                            this.ShowLoadingMsgView("正在下载修复文件 ...", false);
                        }
                        else
                        {
                            this.ShowLoadingMsgView("正在下载更新文件 ...", false);
                        }
                        // Setting Proxy to null makes the client connect directly, without the
                        // system proxy. One client is reused for every download and disposed after
                        // the loop.
                        WebClient client = new WebClient
                        {
                            Proxy = null,
                            Encoding = Encoding.UTF8
                        };
                        // Total file count, used both for the "[n/total]" progress text and for
                        // the completeness check after downloading.
                        int count = 0;
                        foreach (UpdateFilesGroupEntity filesGroup in pendingGroups)
                        {
                            count += filesGroup.Files.Count;
                        }
                        List<UpdateLocalFileEntity> downloadedFiles = new List<UpdateLocalFileEntity>();
                        // Advanced once per file, not per retry, so progress reads 1/3, 2/3, 3/3
                        // regardless of attempts.
                        int fileNumber = 1;
                        foreach (UpdateFilesGroupEntity filesGroup in pendingGroups)
                        {
                            foreach (UpdateFileEntity updateFileEntity in filesGroup.Files)
                            {
                                if (this.IsRepairModel)
                                {
                                    this.ShowLoadingMsgView(string.Format("正在下载修复文件[{0}/{1}] ...", fileNumber++, count), false);
                                }
                                else
                                {
                                    this.ShowLoadingMsgView(string.Format("正在下载更新文件[{0}/{1}] ...", fileNumber++, count), false);
                                }
                                // Up to five attempts per file. A verified file breaks out of the
                                // loop. A hash mismatch or any exception, which the empty catch
                                // swallows, moves on to the next attempt with a fresh temp name.
                                for (int i = 0; i < 5; i++)
                                {
                                    try
                                    {
                                        // Each attempt downloads to a unique GUID-named file in a
                                        // Temp folder under the work directory, creating that
                                        // folder first.
                                        string tempFile = Path.Combine(KeyValueDatas.AppLocalWorkSit, "Temp", string.Format("{0}.data", Guid.NewGuid().ToString("N")));
                                        Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
                                        client.DownloadFile(new Uri(updateFileEntity.Url), tempFile);
                                        if (File.Exists(tempFile))
                                        {
                                            // Packed entries are archives; only the entry whose
                                            // FileName exactly equals the manifest Name is
                                            // extracted, into a second GUID-named temp file.
                                            if ((updateFileEntity.StType == ByStTypes.Ziped) || (updateFileEntity.StType == ByStTypes.ZipAndEncrypted))
                                            {
                                                string extractedFile = Path.Combine(KeyValueDatas.AppLocalWorkSit, "Temp", string.Format("{0}.data", Guid.NewGuid().ToString("N")));
                                                using (ZipFile zip = new ZipFile(tempFile, Encoding.UTF8))
                                                {
                                                    if (updateFileEntity.StType == ByStTypes.ZipAndEncrypted)
                                                    {
                                                        // Encrypted archives need the password set before
                                                        // any entry is extracted.
                                                        zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                                                    }
                                                    // Extraction stops after the first matching entry.
                                                    // If no entry matches, extractedFile is never
                                                    // created and the attempt fails at the Exists check
                                                    // below.
                                                    foreach (ZipEntry entry in zip)
                                                    {
                                                        if (entry.FileName == updateFileEntity.Name)
                                                        {
                                                            using (FileStream stream = new FileStream(extractedFile, FileMode.Create))
                                                            {
                                                                entry.Extract(stream);
                                                                stream.Flush();
                                                                try
                                                                {
                                                                    stream.Close();
                                                                    stream.Dispose();
                                                                }
                                                                catch
                                                                {
                                                                }
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                // The downloaded archive is deleted whether or not
                                                // extraction succeeded, since only the extracted
                                                // file is kept.
                                                try
                                                {
                                                    System.IO.File.Delete(tempFile);
                                                }
                                                catch
                                                {
                                                }
                                                if (File.Exists(extractedFile))
                                                {
                                                    string hash = HashCodeHelper.GetMd5ForFile(extractedFile);
                                                    // The manifest hash is checked against the extracted
                                                    // content, not against the archive itself.
                                                    if (hash.ToLower() == updateFileEntity.Hash.ToLower())
                                                    {
                                                        downloadedFiles.Add(new UpdateLocalFileEntity
                                                        {
                                                            Site = filesGroup.Site,
                                                            LocalTempPath = extractedFile,
                                                            UpdateEntity = updateFileEntity
                                                        });
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // A mismatching extraction is deleted so a failed
                                                        // attempt leaves no stray temp file.
                                                        System.IO.File.Delete(extractedFile);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Unpacked downloads are verified directly; on
                                                // success the temp file itself becomes the file to
                                                // install.
                                                string hash = HashCodeHelper.GetMd5ForFile(tempFile);
                                                if (hash.ToLower() == updateFileEntity.Hash.ToLower())
                                                {
                                                    downloadedFiles.Add(new UpdateLocalFileEntity
                                                    {
                                                        Site = filesGroup.Site,
                                                        LocalTempPath = tempFile,
                                                        UpdateEntity = updateFileEntity
                                                    });
                                                    break;
                                                }
                                                else
                                                {
                                                    System.IO.File.Delete(tempFile);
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
                        client.Dispose();
                        // If any file exhausted its five attempts, the install is aborted before
                        // any installed file or process is touched. The text-only message keeps
                        // the window open.
                        if (downloadedFiles.Count != count)
                        {
                            if (this.IsRepairModel)
                            {
                                this.ShowLoadingMsgView("修复失败，修复数据不完整。", true);
                            }
                            else
                            {
                                this.ShowLoadingMsgView("更新失败，更新数据不完整。", true);
                            }
                            return;
                        }
                        if (this.IsRepairModel)
                        {
                            this.ShowLoadingMsgView("正在应用文件修复 ...", false);
                        }
                        else
                        {
                            this.ShowLoadingMsgView("正在应用文件更新 ...", false);
                        }
                        // Maps a process name without extension to the Site whose directory
                        // decides which instances to stop; "/" stands for the base directory
                        // itself.
                        Dictionary<string, string> processDirs = new Dictionary<string, string>();
                        foreach (ProcessExitEntity conflictProcess in versionFiles.ConflictProcess)
                        {
                            string processName = conflictProcess.ProcessName;
                            // GetProcessesByName expects names without extension, so "Foo.exe"
                            // becomes "Foo"; other names are used as given.
                            if (conflictProcess.ProcessName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                            {
                                processName = Path.GetFileNameWithoutExtension(conflictProcess.ProcessName);
                            }
                            // The first mapping for a name wins, and manifest-listed conflict
                            // processes are added first, so their "/" mapping takes precedence
                            // over a downloaded executable's Site.
                            if (!(string.IsNullOrEmpty(processName) || processDirs.ContainsKey(processName)))
                            {
                                processDirs.Add(processName, "/");
                            }
                        }
                        // Every downloaded executable is also stopped, so a running copy does not
                        // lock the file that is about to be replaced.
                        foreach (UpdateLocalFileEntity downloadedFile in downloadedFiles)
                        {
                            if (downloadedFile.UpdateEntity.Name.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string processName = Path.GetFileNameWithoutExtension(downloadedFile.UpdateEntity.Name);
                                if (!processDirs.ContainsKey(processName))
                                {
                                    processDirs.Add(processName, downloadedFile.Site);
                                }
                            }
                        }
                        if (processDirs.Count > 0)
                        {
                            foreach (string processName in processDirs.Keys)
                            {
                                // The path is built like the install target and its trailing
                                // backslash trimmed. Site "/" gives Combine(base, "") = "C:\App\",
                                // trimmed to "C:\App", which then matches Path.GetDirectoryName of
                                // "C:\App\Foo.exe".
                                string directoryName = processDirs[processName].Trim(new char[] { '/', '\\' }).Replace("/", @"\");
                                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName).TrimEnd(new char[] { '\\' });
                                try
                                {
                                    // Only instances whose main module lives in that exact
                                    // directory are killed, compared case-insensitively. Processes
                                    // whose MainModule cannot be read throw and are skipped by the
                                    // per-process catch.
                                    foreach (Process process in Process.GetProcessesByName(processName))
                                    {
                                        try
                                        {
                                            if (Path.GetDirectoryName(process.MainModule.FileName).ToLower() == path.ToLower())
                                            {
                                                process.Kill();
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Counts apply failures; any non-zero value selects the failure message.
                        int failures = 0;
                        for (int j = 0; j < downloadedFiles.Count; j++)
                        {
                            if (this.IsRepairModel)
                            {
                                this.ShowLoadingMsgView(string.Format("正在应用文件修复[{0}/{1}] ...", j + 1, downloadedFiles.Count), false);
                            }
                            else
                            {
                                this.ShowLoadingMsgView(string.Format("正在应用文件更新[{0}/{1}] ...", j + 1, downloadedFiles.Count), false);
                            }
                            string directoryName = downloadedFiles[j].Site.Trim(new char[] { '/', '\\' }).Replace("/", @"\");
                            string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName, downloadedFiles[j].UpdateEntity.Name);
                            // A target outside the base directory counts as a failure and stops
                            // applying the remaining files.
                            if (!IsInsideBaseDirectory(target))
                            {
                                failures++;
                                break;
                            }
                            if (File.Exists(downloadedFiles[j].LocalTempPath))
                            {
                                if (File.Exists(target))
                                {
                                    // The old file is deleted with up to five tries, 200 ms apart,
                                    // to ride out a lock held by a process that is still exiting.
                                    // If every try fails, the Move below fails too.
                                    int attempt = 0;
                                    while (attempt < 5)
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(target);
                                            break;
                                        }
                                        catch
                                        {
                                            Thread.Sleep(200);
                                            attempt++;
                                        }
                                    }
                                }
                                bool moved = false;
                                // Five move attempts with no delay. The target's directory is
                                // created first because a file may belong to a folder that does
                                // not yet exist.
                                for (int k = 0; k < 5; k++)
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                                        System.IO.File.Move(downloadedFiles[j].LocalTempPath, target);
                                        try
                                        {
                                            // A failure to set the hidden attribute is ignored and
                                            // does not count as a failed move.
                                            if (downloadedFiles[j].UpdateEntity.IsHide)
                                            {
                                                System.IO.File.SetAttributes(target, System.IO.File.GetAttributes(target) | FileAttributes.Hidden);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        moved = true;
                                        break;
                                    }
                                    catch
                                    {
                                    }
                                }
                                // The first file that cannot be moved stops the loop, so files
                                // after it are not applied.
                                if (!moved)
                                {
                                    failures++;
                                    break;
                                }
                            }
                        }
                        // On success, repair mode just closes; update mode schedules the close and
                        // then starts the main executable from the base directory if it exists.
                        if (failures <= 0)
                        {
                            stage = 200;
                            if (this.IsRepairModel)
                            {
                                this.ShowMsgAndClose("", 3000);
                                return;
                            }
                            this.ShowMsgAndClose("", 3000);
                            try
                            {
                                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BKLiveREC.exe");
                                if (File.Exists(fileName))
                                {
                                    Process.Start(fileName);
                                }
                                return;
                            }
                            catch
                            {
                                return;
                            }
                        }
                        // Apply failures leave a text-only message without scheduling a close, so
                        // the window stays open.
                        if (this.IsRepairModel)
                        {
                            this.ShowLoadingMsgView("修复失败，请稍后重试。", true);
                            return;
                        }
                        this.ShowLoadingMsgView("更新失败，请稍后重试。", true);
                    }
                    else
                    {
                        // Nothing needed downloading, so the form simply closes after three
                        // seconds.
                        if (this.IsRepairModel)
                        {
                            this.ShowMsgAndClose("", 3000);
                            return;
                        }
                        this.ShowMsgAndClose("", 3000);
                        return;
                    }
                    return;
                }
            }
            catch
            {
                // Any exception escaping the inner catches, such as from the manifest parsing or
                // the process list, ends the run by closing the form.
                if (this.IsRepairModel)
                {
                    this.ShowMsgAndClose("", 3000);
                    return;
                }
                this.ShowMsgAndClose("", 3000);
                return;
            }
            // Reached only when the manifest request returned null; stage is 1 there.
            if (stage > 0)
            {
                if (this.IsRepairModel)
                {
                    this.ShowMsgAndClose("", 3000);
                }
                else
                {
                    this.ShowMsgAndClose("", 3000);
                }
            }
            else if (this.IsRepairModel)
            {
                this.ShowMsgAndClose("", 3000);
            }
            else
            {
                this.ShowMsgAndClose("", 3000);
            }
        }

        /// <summary>
        /// Hides both controls on the UI thread; exceptions from Invoke, such as after the form is
        /// disposed, are swallowed.
        /// </summary>
        private void CloseLoadingMsgView()
        {
            try
            {
                base.Invoke((MethodInvoker) delegate
                {
                    try
                    {
                        this.picBox_Loading.Visible = false;
                        this.lb_WaitMsg.Visible = false;
                    }
                    catch
                    {
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Standard designer disposal of the component container before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the spinner sits at x=16 and the label at x=53. The designer also wires
        /// the Load event that starts the worker thread.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainFormNew));
            this.lb_WaitMsg = new Label();
            this.picBox_Loading = new PictureBox();
            ((ISupportInitialize) this.picBox_Loading).BeginInit();
            base.SuspendLayout();
            this.lb_WaitMsg.AutoSize = true;
            this.lb_WaitMsg.ForeColor = Color.FromArgb(64, 64, 64);
            this.lb_WaitMsg.Location = new Point(53, 20);
            this.lb_WaitMsg.Name = "lb_WaitMsg";
            this.lb_WaitMsg.Size = new Size(137, 12);
            this.lb_WaitMsg.TabIndex = 22;
            this.lb_WaitMsg.Text = "正在联系更新服务器 ...";
            this.picBox_Loading.Image = DorleNex.Updater.Properties.Resources.Loading_A;
            this.picBox_Loading.Location = new Point(16, 18);
            this.picBox_Loading.Name = "picBox_Loading";
            this.picBox_Loading.Size = new Size(32, 16);
            this.picBox_Loading.TabIndex = 21;
            this.picBox_Loading.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(310, 52);
            base.Controls.Add(this.lb_WaitMsg);
            base.Controls.Add(this.picBox_Loading);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "MainFormNew";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "播客录播助手 - 获取更新";
            base.TopMost = true;
            base.Load += new EventHandler(this.MainFormNew_Load);
            ((ISupportInitialize) this.picBox_Loading).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// The worker runs as a background thread, so it does not keep the process alive once the
        /// form closes and the message loop ends.
        /// </summary>
        private void MainFormNew_Load(object sender, EventArgs e)
        {
            this.threadCheckAndUpdate = new Thread(new ThreadStart(this.CheckAndUpdateMethod)) {
                IsBackground = true
            };
            this.threadCheckAndUpdate.Start();
        }

        /// <summary>
        /// Resolves both paths to full form, so ".." segments are collapsed before the prefix test.
        /// The appended separator keeps a base "C:\App" from accepting "C:\App2\x". Any path error
        /// counts as outside.
        /// </summary>
        private static bool IsInsideBaseDirectory(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Marshals a status update onto the UI thread with a blocking Invoke, so the worker waits
        /// until the label has changed.
        /// </summary>
        private void ShowLoadingMsgView(string msgValue, bool isShowTextOnly = false)
        {
            try
            {
                base.Invoke((MethodInvoker) delegate
                {
                    try
                    {
                        // Text-only mode hides the spinner and shifts the label to the spinner's X
                        // minus 2 (14 with the designer layout). The other branch restores x=53
                        // and shows the spinner.
                        if (isShowTextOnly)
                        {
                            this.picBox_Loading.Visible = false;
                            this.lb_WaitMsg.Location = new Point(this.picBox_Loading.Location.X - 2, this.lb_WaitMsg.Location.Y);
                        }
                        else
                        {
                            this.lb_WaitMsg.Location = new Point(53, this.lb_WaitMsg.Location.Y);
                            this.picBox_Loading.Visible = true;
                        }
                        this.lb_WaitMsg.Text = msgValue;
                        this.lb_WaitMsg.Visible = true;
                    }
                    catch
                    {
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the text without the spinner, then a separate background thread sleeps waitTime
        /// milliseconds and closes the form on the UI thread. The calling worker returns
        /// immediately rather than waiting for the close.
        /// </summary>
        private void ShowMsgAndClose(string msgValue, int waitTime = 3000)
        {
            this.ShowLoadingMsgView(msgValue, true);
            new Thread(delegate () {
                try
                {
                    Thread.Sleep(waitTime);
                    base.Invoke((MethodInvoker) delegate
                    {
                        try
                        {
                            this.Close();
                        }
                        catch
                        {
                        }
                    });
                }
                catch
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Handle to the worker started in MainFormNew_Load; it is not joined or read elsewhere in
        /// this form.
        /// </summary>
        private Thread threadCheckAndUpdate { get; set; }

        private string[] startArgs { get; set; }

        /// <summary>
        /// Scans the start arguments for "-repair", compared after ToLower, so "-Repair" matches as
        /// well. A true result is cached in _IsRepairModel; a false result is recomputed on each
        /// read.
        /// </summary>
        private bool IsRepairModel
        {
            get
            {
                if (!this._IsRepairModel && ((this.startArgs != null) && (this.startArgs.Length > 0)))
                {
                    foreach (string str in this.startArgs)
                    {
                        if (str.ToLower() == "-repair")
                        {
                            this._IsRepairModel = true;
                            break;
                        }
                    }
                }
                return this._IsRepairModel;
            }
        }
    }
}
