/*
 * A single-window updater. On load it starts a background thread that fetches the latest release
 * and its manifest, finds the files whose local hash differs, downloads and verifies each with
 * retries, ends matching processes, and moves the files into the application folder. Progress
 * reaches the UI through ShowStatus, which uses Invoke: intermediate steps appear in a borderless
 * popup, and final text goes into the main window. ShowFinalStatus closes the form after a delay.
 * Closing launches the main executable, which gets a flag only if the update succeeded.
 * Command-line flags, matched case-insensitively, choose the message wording, an alternate target
 * path and error logging.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The form is only a status display; all update work happens in RunUpdate on a worker thread.
/// </summary>
internal sealed class UpdateForm : Form
{
    #region Static fields

    /// <summary>
    /// The most recently constructed form. GetTargetPath reads it statically, so the
    /// alternate-target flag can affect path lookups made from anywhere.
    /// </summary>
    private static UpdateForm instance;

    #endregion
    #region Variables

    private Thread workerThread;
    private string[] args;
    /// <summary>
    /// The current intermediate popup, or null. It is only touched inside Invoke, on the UI thread.
    /// </summary>
    private Form statusForm;

    /// <summary>
    /// The first three fields cache flags found in args. updateSucceeded is written by the worker
    /// thread and read by FormClosing on the UI thread.
    /// </summary>
    bool isDesktopEdition, isAlternateTarget, isTestMode, updateSucceeded;

    #endregion

    #region Designer

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblMainTitle;
    private System.Windows.Forms.PictureBox picMain;

    /// <summary>
    /// Disposes designer components. The popup in statusForm is owned by this form, not by
    /// components.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
        if (disposing && (components != null)) { components.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
        this.lblMainTitle = new System.Windows.Forms.Label();
        this.picMain = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.picMain)).BeginInit();
        this.SuspendLayout();
        // 
        // lblMainTitle
        // 
        this.lblMainTitle.AutoSize = true;
        this.lblMainTitle.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblMainTitle.Location = new System.Drawing.Point(53, 20);
        this.lblMainTitle.Name = "lblMainTitle";
        this.lblMainTitle.Size = new System.Drawing.Size(137, 12);
        this.lblMainTitle.TabIndex = 22;
        this.lblMainTitle.Text = "正在自动更新中，请稍后...";
        // 
        // picMain
        // 
        this.picMain.Image = ((System.Drawing.Image)(AppPaths.GetLoadingImage()));
        this.picMain.Location = new System.Drawing.Point(16, 18);
        this.picMain.Name = "picMain";
        this.picMain.Size = new System.Drawing.Size(32, 16);
        this.picMain.TabIndex = 21;
        this.picMain.TabStop = false;
        // 
        // UpdateForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(310, 52);
        this.Controls.Add(this.lblMainTitle);
        this.Controls.Add(this.picMain);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "UpdateForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "自动更新 - v2.5.11.0";
        this.TopMost = true;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateForm_FormClosing);
        this.Load += new System.EventHandler(this.UpdateForm_Load);
        ((System.ComponentModel.ISupportInitialize)(this.picMain)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    #region Methods

    /// <summary>
    /// args may be null; every flag check tests for null and empty before scanning.
    /// </summary>
    internal UpdateForm(string[] args = null)
    {
        this.InitializeComponent();
        SetInstance(this);
        SetArgs(args);
        // The desktop edition replaces the designer title with a resource string.
        if (this.IsDesktopEdition())
        {
            this.Text = string.Format(ResourceStrings.GetString(-1624819018));
        }
    }

    internal static UpdateForm GetInstance()
    {
        return instance;
    }

    static void SetInstance(UpdateForm form)
    {
        instance = form;
    }

    /// <summary>
    /// Falls back to the normal target path when no form has been constructed yet or the alternate
    /// flag is absent.
    /// </summary>
    internal static string GetTargetPath()
    {
        string path = AppPaths.GetTargetPath();
        if (GetInstance() != null && GetInstance().IsAlternateTarget())
        {
            path = AppPaths.GetAlternateTargetPath();
        }
        return path;
    }

    Thread GetWorkerThread()
    {
        return workerThread;
    }

    void SetWorkerThread(Thread thread)
    {
        workerThread = thread;
    }

    string[] GetArgs()
    {
        return args;
    }

    void SetArgs(string[] value)
    {
        args = value;
    }

    /// <summary>
    /// Scans args for the flag after ToLower. A true result is cached, while a false result is
    /// rescanned on each call.
    /// </summary>
    bool IsDesktopEdition()
    {
        if (isDesktopEdition == false && GetArgs() != null && GetArgs().Length > 0)
        {
            string[] items = GetArgs();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].ToLower() == @"-drasavan")
                {
                    isDesktopEdition = true;
                    break;
                }
            }
        }
        return isDesktopEdition;
    }

    /// <summary>
    /// Same scan-and-cache pattern as IsDesktopEdition, for the alternate-target flag.
    /// </summary>
    bool IsAlternateTarget()
    {
        if (isAlternateTarget == false && GetArgs() != null && GetArgs().Length > 0)
        {
            string[] items = GetArgs();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].ToLower() == @"-xiaoxiao")
                {
                    isAlternateTarget = true;
                    break;
                }
            }
        }
        return isAlternateTarget;
    }

    /// <summary>
    /// Same scan-and-cache pattern, for the flag that enables writing the missing-file log.
    /// </summary>
    bool IsTestMode()
    {
        if (isTestMode == false && GetArgs() != null && GetArgs().Length > 0)
        {
            string[] items = GetArgs();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].ToLower() == @"-test")
                {
                    isTestMode = true;
                    break;
                }
            }
        }
        return isTestMode;
    }

    void UpdateForm_Load(Object sender, EventArgs e)
    {
        // The work runs off the UI thread so the form can paint. As a background thread it does
        // not keep the process alive once the form has closed.
        SetWorkerThread(new Thread(RunUpdate) { IsBackground = true });
        GetWorkerThread().Start();
    }

    /// <summary>
    /// Drives the whole update. stage is 0 until a release is found, becomes 1 before the manifest
    /// request, and becomes 200 on success. Every branch that installs, fails or throws returns
    /// early. Code after the try block is reached only when a release was found but the manifest
    /// was null or no package needed files.
    /// </summary>
    void RunUpdate()
    {
        List<ConnectionProfile> downloaded;

        int stage = 0;

        try
        {
            System.Threading.Thread.Sleep(320);
            if (IsDesktopEdition())
            {
                ShowStatus(@"开始查找更新文件，请稍后...", false);
            }
            else
            {
                ShowStatus(@"开始查走进化ing，请稍后...", false);
            }

            UpdateManifest manifest;

            // A null release ends the run with the closing message and an automatic close.
            UpdateRequest release = UpdateChecker.FetchLatestRelease(IsDesktopEdition());
            if (release != null)
            {
                System.Threading.Thread.Sleep(240);
                if (IsDesktopEdition())
                {
                    ShowStatus(@"已找到新的配置文件，准备检查可用的更新...", false);
                }
                else
                {
                    ShowStatus(@"已发现新过程，让我弄清楚需要改变什么...", false);
                }

                stage = 1;

                // The timestamp, formatted to milliseconds, is appended as a path segment so the
                // manifest URL differs on each run.
                manifest = UpdateChecker.FetchManifest(string.Format(@"{0}Update/{1}", release.GetBaseUrl(), DateTime.Now.ToString(@"yyyyMMddHHmmssfff")));
                if (manifest != null)
                {
                    // Collects trimmed copies of packages that still have files to fetch.
                    List<PackageInfo> packages = new List<PackageInfo>();

                    foreach (PackageInfo package in manifest.GetPackages())
                    {
                        // A package is considered only when it has no rule set or none of its
                        // rules match this system. A matching rule therefore excludes the package.
                        if (package.GetSystemRules() == null || package.GetSystemRules().MatchesCurrentSystem() == false)
                        {
                            // Bitness filter. For example, a package with process bits 64 is
                            // skipped in a 32-bit process even on a 64-bit OS.
                            if (package.GetProcessBits().HasValue && package.GetProcessBits().Value != (System.Environment.Is64BitProcess ? 64 : 32)) continue;
                            if (package.GetOsBits().HasValue && package.GetOsBits().Value != (System.Environment.Is64BitOperatingSystem ? 64 : 32)) continue;

                            // The copy keeps the folder and rules but only the files that need
                            // downloading. Bitness is not copied because nothing after the filter
                            // reads it.
                            PackageInfo pending = new PackageInfo();
                            pending.SetDirectory(package.GetDirectory());
                            pending.SetSystemRules(package.GetSystemRules());

                            foreach (OwnerInfo file in package.GetFiles())
                            {
                                // A manifest folder such as "/bin/x/" becomes "bin\x" before it is
                                // combined with the application folder.
                                string dir = package.GetDirectory().Trim('/', '\\').Replace('/', '\\');
                                string localPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, dir, file.GetName());
                                if (System.IO.File.Exists(localPath) == true)
                                {
                                    string hash = FileHasher.GetFileHash(localPath);
                                    // A local file whose hash matches the manifest, compared
                                    // case-insensitively, is left alone. A missing file or an
                                    // empty hash means the file is downloaded.
                                    if (string.IsNullOrEmpty(hash) == false && hash.ToLower() == file.GetHash().ToLower()) continue;
                                }

                                pending.GetFiles().Add(file);
                            }

                            // Packages whose files are all current are dropped, so packages.Count
                            // == 0 means there is nothing to do.
                            if (pending.GetFiles().Count > 0) { packages.Add(pending); }
                        }
                    }

                    if (packages.Count > 0)
                    {
                        if (IsDesktopEdition())
                        {
                            ShowStatus(@"已找到 {新的变更}，准备开始无痛更新...", false);
                        }
                        else
                        {
                            ShowStatus(@"已找到 {新的进化}，开始逼死人类吧...", false);
                        }

                        WebClient client = new WebClient() { Encoding = System.Text.Encoding.UTF8 };
                        int total = 0;
                        // allFiles keeps every wanted file so the URLs that never verified can be
                        // listed later.
                        List<OwnerInfo> allFiles = new List<OwnerInfo>();
                        foreach (PackageInfo item in packages) { total += item.GetFiles().Count; allFiles.AddRange(item.GetFiles()); }
                        // Each entry pairs a verified temp file with its manifest record and its
                        // package folder.
                        downloaded = new List<ConnectionProfile>();
                        int counter = 1;
                        foreach (PackageInfo package in packages)
                        {
                            foreach (OwnerInfo file in package.GetFiles())
                            {
                                if (IsDesktopEdition())
                                {
                                    // counter advances once per file inside the format call, so
                                    // three files show 1/3, 2/3 and 3/3.
                                    ShowStatus(string.Format(@"准备下载 {0}/{1}...", counter++, total), false);
                                }
                                else
                                {
                                    ShowStatus(string.Format(@"准备下载DNA{0}/{1}...", counter++, total), false);
                                }
                                //不断尝试直到成功
                                for (int attempt = 0; attempt < 5; attempt++)
                                {
                                    // Up to five attempts per file. Each attempt uses a fresh
                                    // GUID-named temp file, and a download error, a missing
                                    // archive entry or a hash mismatch moves on to the next
                                    // attempt. A file can therefore end with no entry in
                                    // downloaded.
                                    try
                                    {
                                        // Passing "Update_" as its own path segment puts the file
                                        // in an Update_ subfolder of the temp directory, like
                                        // <temp>\Update_\<32 hex digits>.tmp; the next line
                                        // creates that folder.
                                        string tempFile = System.IO.Path.Combine(TempPaths.GetTempDirectory(), @"Update_", string.Format(@"{0}.tmp", System.Guid.NewGuid().ToString("N")));
                                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tempFile));
                                        client.DownloadFile(new Uri(file.GetUrl()), tempFile);
                                        if (System.IO.File.Exists(tempFile))
                                        {
                                            // For archives, the entry named like the file is
                                            // extracted to a second temp file and the archive is
                                            // then deleted. Other files are verified as
                                            // downloaded.
                                            if (file.GetArchiveType() == ArchiveType.ZipStore || file.GetArchiveType() == ArchiveType.ZipEncrypt)
                                            {
                                                //解决压缩包中的含有/的源文件路径,无法解压问题
                                                string extractedFile = System.IO.Path.Combine(TempPaths.GetTempDirectory(), @"Update_", string.Format(@"{0}.tmp", System.Guid.NewGuid().ToString("N")));
                                                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(tempFile, System.Text.Encoding.UTF8))
                                                {
                                                    // Encrypted archives need the password set before
                                                    // any entry is extracted.
                                                    if (file.GetArchiveType() == ArchiveType.ZipEncrypt)
                                                    {
                                                        zip.Password = @"ZIP_PASSWORD_PLACEHOLDER";
                                                    }
                                                    foreach (Ionic.Zip.ZipEntry entry in zip.Entries)
                                                    {
                                                        // Compared for exact, case-sensitive equality with
                                                        // the whole entry name, and only the first such
                                                        // entry is extracted.
                                                        if (entry.FileName == (file.GetName()))
                                                        {
                                                            using (System.IO.FileStream stream = new System.IO.FileStream(extractedFile, System.IO.FileMode.Create))
                                                            {
                                                                entry.Extract(stream);
                                                                stream.Flush();
                                                                try
                                                                {
                                                                    //强制关闭文件流
                                                                    stream.Close();
                                                                    stream.Dispose();
                                                                }
                                                                catch { }
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }

                                                // The archive is removed whether or not a matching
                                                // entry was found; a failed delete is ignored.
                                                try
                                                {
                                                    //删除压缩文件
                                                    System.IO.File.Delete(tempFile);
                                                }
                                                catch { }

                                                // If no entry matched, extractedFile does not exist
                                                // and this attempt fails. Otherwise its hash must
                                                // match the manifest, compared case-insensitively.
                                                if (System.IO.File.Exists(extractedFile) == true && FileHasher.GetFileHash(extractedFile).ToLower() == file.GetHash().ToLower())
                                                {
                                                    // Records where the verified file waits and which
                                                    // package folder it belongs to; break ends the
                                                    // retries for this file.
                                                    ConnectionProfile profile = new ConnectionProfile();
                                                    profile.SetDirectory(package.GetDirectory());
                                                    profile.SetLocalPath(extractedFile);
                                                    profile.SetOwner(file);
                                                    downloaded.Add(profile);
                                                    break;
                                                }
                                                else
                                                {
                                                    // File.Delete does not throw for an absent file, so
                                                    // this also covers the case where no entry was
                                                    // extracted.
                                                    System.IO.File.Delete(extractedFile);
                                                }
                                            }
                                            else
                                            {
                                                // Non-archive files are verified directly; a
                                                // mismatched download is deleted and retried.
                                                if (FileHasher.GetFileHash(tempFile).ToLower() == file.GetHash().ToLower())
                                                {
                                                    ConnectionProfile profile = new ConnectionProfile();
                                                    profile.SetDirectory(package.GetDirectory());
                                                    profile.SetLocalPath(tempFile);
                                                    profile.SetOwner(file);
                                                    downloaded.Add(profile);
                                                    break;
                                                }
                                                else
                                                {
                                                    System.IO.File.Delete(tempFile);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        // Errors are only written to the console, and the loop
                                        // continues with the next attempt.
                                        Console.WriteLine(exp.Message);
                                    }
                                }
                            }
                        }
                        // After this, files are installed only if every wanted file verified.
                        // Otherwise nothing is moved and the missing URLs are reported.
                        client.Dispose();

                        //检查是否全部文件都已下载
                        if (downloaded.Count == total)
                        {
                            //说明下载完成，开始覆盖文件
                            if (IsDesktopEdition())
                            {
                                ShowStatus(@"下载完成，开始忍者一般的暗杀...", false);
                            }
                            else
                            {
                                ShowStatus(@"下载完成，开始完成进化...", false);
                            }

                            //截杀进程
                            Dictionary<string, string> processDirs = new Dictionary<string, string>();

                            // Builds a map from process name to folder. Conflict scripts from the
                            // manifest map to the Scripts folder, with a ".callscript" suffix
                            // stripped, so "Tool.callscript" becomes process "Tool". The first
                            // entry for a name wins.
                            foreach (ReleaseHolder script in manifest.GetConflictScripts())
                            {
                                string processName = script.GetName();
                                if (script.GetName().EndsWith(".callscript", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    processName = System.IO.Path.GetFileNameWithoutExtension(script.GetName());
                                }

                                if (string.IsNullOrEmpty(processName) == false && processDirs.ContainsKey(processName) == false)
                                {
                                    processDirs.Add(processName, @"Scripts");
                                }
                            }

                            // Downloaded ".callscript" files add their base name with their own
                            // package folder, unless a conflict script has already claimed that
                            // name.
                            foreach (ConnectionProfile item in downloaded)
                            {
                                if (item.GetOwner().GetName().EndsWith(".callscript", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    string processName = System.IO.Path.GetFileNameWithoutExtension(item.GetOwner().GetName());
                                    if (processDirs.ContainsKey(processName) == false)
                                    {
                                        processDirs.Add(processName, item.GetDirectory());
                                    }
                                }
                            }

                            if (processDirs.Count > 0)
                            {
                                foreach (string processName in processDirs.Keys)
                                {
                                    // A process is ended only when its executable's folder starts
                                    // with <application folder>\<dir>, compared
                                    // case-insensitively.
                                    string dir = processDirs[processName].Trim('/', '\\').Replace('/', '\\');
                                    string fullDir = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, dir).TrimEnd('\\');
                                    try
                                    {
                                        foreach (var process in System.Diagnostics.Process.GetProcessesByName(processName))
                                        {
                                            try
                                            {
                                                // MainModule can throw for processes the updater
                                                // cannot inspect. The inner catch leaves those
                                                // running and moves on.
                                                if (System.IO.Path.GetDirectoryName(process.MainModule.FileName).StartsWith(fullDir, StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    process.Kill();
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    catch { }
                                }
                            }

                            // Each failure breaks out of the loop at once, so failures is 0 or 1.
                            // Files before the failure are already replaced, and later ones stay
                            // in temp.
                            int failures = 0;
                            for (int i = 0; i < downloaded.Count; i++)
                            {
                                if (IsDesktopEdition())
                                {
                                    ShowStatus(string.Format(@"进行中 {0}/{1}...", i + 1, downloaded.Count), false);
                                }
                                else
                                {
                                    ShowStatus(string.Format(@"DNA整合中...{0}/{1}...", i + 1, downloaded.Count), false);
                                }
                                string dir = downloaded[i].GetDirectory().Trim('/', '\\').Replace('/', '\\');
                                string target = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, dir, downloaded[i].GetOwner().GetName());
                                // A target that resolves outside the application folder, for
                                // example from a name containing "..\..", counts as a failure and
                                // stops the install.
                                if (IsInsideBaseDirectory(target) == false)
                                {
                                    failures++;
                                    break;
                                }
                                // A profile whose temp file has vanished is skipped without
                                // counting as a failure.
                                if (System.IO.File.Exists(downloaded[i].GetLocalPath()) == true)
                                {
                                    if (System.IO.File.Exists(target) == true)
                                    {
                                        // Deletion is retried up to five times, 200 ms apart. If
                                        // every try fails, the Move below fails too, because the
                                        // two-argument File.Move does not overwrite.
                                        for (int attempt = 0; attempt < 5; attempt++)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(target);
                                                break;
                                            }
                                            catch { System.Threading.Thread.Sleep(200); }
                                        }
                                    }

                                    bool moved = false;
                                    // The move is retried up to five times with no delay.
                                    // CreateDirectory covers package folders that do not exist
                                    // yet.
                                    for (int attempt = 0; attempt < 5; attempt++)
                                    {
                                        try
                                        {
                                            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                                            System.IO.File.Move(downloaded[i].GetLocalPath(), target);
                                            try
                                            {
                                                // A failure to set the hidden attribute does not
                                                // undo the move.
                                                if (downloaded[i].GetOwner().IsHidden() == true) { System.IO.File.SetAttributes(target, System.IO.File.GetAttributes(target) | System.IO.FileAttributes.Hidden); }
                                            }
                                            catch { }
                                            moved = true;
                                            break;
                                        }
                                        catch { }
                                    }

                                    if (moved == false)
                                    {
                                        failures++;
                                        break;
                                    }
                                }
                            }

                            // Success sets updateSucceeded, which FormClosing reads to pass a flag
                            // to the launched program.
                            if (failures == 0)
                            {
                                stage = 200;
                                if (IsDesktopEdition())
                                {
                                    ShowFinalStatus(@"更新成功，猜你喜欢~~~", 3000);
                                }
                                else
                                {
                                    ShowFinalStatus(@"进化成功，能量满格！！！", 3000);
                                }
                                updateSucceeded = true;
                                return;
                            }

                            // Unlike ShowFinalStatus, this only shows text and does not schedule a
                            // close, so the form stays open.
                            if (IsDesktopEdition())
                            {
                                ShowStatus(@"手脚真利索！", true);
                            }
                            else
                            {
                                ShowStatus(@"好特例独行的继承者啊~", true);
                            }
                            return;
                        }
                        else
                        {
                            // A file counts as missing when its URL is not among the verified
                            // downloads.
                            List<string> downloadedUrls = new List<string>();
                            foreach (ConnectionProfile item in downloaded) { downloadedUrls.Add(item.GetOwner().GetUrl()); }

                            List<string> missingUrls = new List<string>();
                            foreach (OwnerInfo file in allFiles)
                            {
                                if (downloadedUrls.Contains(file.GetUrl()) == false) { missingUrls.Add(file.GetUrl()); }
                            }

                            if (missingUrls.Count > 0)
                            {
                                //保存到文件
                                try
                                {
                                    // The log is written only in test mode and overwrites
                                    // Error.txt in the application folder.
                                    if (GetInstance() != null && GetInstance().IsTestMode())
                                    {
                                        System.Text.StringBuilder log = new System.Text.StringBuilder();

                                        log.AppendLine(string.Format(@"超过 {0} 错过更新", DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss")));
                                        log.AppendLine(@"以下文件是服务器更新时间异常的：");

                                        for (int i = 0; i < missingUrls.Count; i++)
                                        {
                                            log.AppendLine(string.Format(@"{0}, {1}", i + 1, missingUrls[i]));
                                        }

                                        log.AppendLine();
                                        log.AppendLine();

                                        System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Error.txt"), log.ToString());
                                    }
                                }
                                catch { }
                            }

                            // Like the install-failure path, this leaves the form open.
                            if (IsDesktopEdition())
                            {
                                ShowStatus(@"准备结束更新程序", true);
                            }
                            else
                            {
                                ShowStatus(@"物种即将大灭绝，赶快逃跑...", true);
                            }
                            return;
                        }
                    }
                }
            }
            else
            {
                //找不到更新接口
                if (IsDesktopEdition())
                {
                    ShowFinalStatus(@"结束啦~~~", 3000);
                }
                else
                {
                    ShowFinalStatus(@"欠我一发望虹改版天牢侦察机~~~", 3000);
                }
                return;
            }
        }
        catch
        {
            //处理异常
            if (IsDesktopEdition())
            {
                // Any exception from the update lands here and closes the form after the delay.
                // Files already moved stay in place.
                ShowFinalStatus(@"结束啦~~~", 3000);
            }
            else
            {
                ShowFinalStatus(@"欠我一发望虹改版天牢侦察机~~~", 3000);
            }
            return;
        }

        // stage is 1 here: a release was found, but the manifest was null or every file was
        // current.
        if (stage > 0)
        {
            if (IsDesktopEdition())
            {
                ShowFinalStatus(@"手脚真利索！", 3000);
            }
            else
            {
                ShowFinalStatus(@"好特例独行的继承者啊~", 3000);
            }
        }
        else
        {
            //这条文件居然找不到
            if (IsDesktopEdition())
            {
                ShowFinalStatus(@"结束啦~~~", 3000);
            }
            else
            {
                ShowFinalStatus(@"欠我一发望虹改版天牢侦察机~~~", 3000);
            }
        }
    }

    /// <summary>
    /// Puts the message in the main window, then waits on another background thread for delayMs
    /// plus 680 ms (3000 gives about 3.68 s). It then hides the controls and closes the form
    /// through Invoke, which triggers FormClosing.
    /// </summary>
    void ShowFinalStatus(string message, int delayMs)
    {
        ShowStatus(message, true);

        Thread worker = new Thread(delegate ()
        {
            Thread.Sleep(delayMs);
            Thread.Sleep(680);

            HideStatus();
            try { this.Invoke(new MethodInvoker(this.Close)); }
            catch { }
        })
        { IsBackground = true };
        worker.Start();
    }

    /// <summary>
    /// Runs on the UI thread through Invoke, which blocks the worker until the update is done. Each
    /// call first closes the previous popup, so at most one exists. Final messages go to the main
    /// label with the image hidden; others open a new popup. Errors, including Invoke on a disposed
    /// form, are swallowed.
    /// </summary>
    void ShowStatus(string message, bool isFinal)
    {
        try
        {
            this.Invoke(new MethodInvoker(delegate
            {
                try
                {
                    //关闭上一条状态窗口
                    if (this.statusForm != null) { this.statusForm.Close(); this.statusForm = null; }
                    if (isFinal == true)
                    {
                        picMain.Visible = false;
                        lblMainTitle.Text = message;
                        lblMainTitle.Visible = true;
                    }
                    else
                    {
                        // TransparencyKey equals the white BackColor, so the popup background is
                        // see-through and only the label text shows.
                        this.statusForm = new Form()
                        {
                            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F),
                            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font,
                            BackColor = System.Drawing.Color.White,
                            ClientSize = new System.Drawing.Size(310, 52),
                            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None,
                            ShowIcon = false,
                            ShowInTaskbar = false,
                            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen,
                            Text = string.Empty,
                            TopMost = true,
                            TransparencyKey = System.Drawing.Color.White
                    };

                        if (IsDesktopEdition())
                        {
                            statusForm.Text = string.Format(ResourceStrings.GetString(-1624819018));
                        }

                        statusForm.Controls.Add(new System.Windows.Forms.Label()
                        {
                            AutoSize = true,
                            ForeColor = System.Drawing.Color.FromArgb(64, 64, 64),
                            Location = new System.Drawing.Point(49, 24),
                            Name = @"lblTitle",
                            Text = message,
                            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                            TabIndex = 0
                        });

                        // Showing the popup with this form as owner keeps it tied to the main
                        // window.
                        statusForm.Show(this);
                    }
                }
                catch { }
            }));
        }
        catch { }
    }

    /// <summary>
    /// Marshals HideStatusControls onto the UI thread; it fails silently if the form is already
    /// gone.
    /// </summary>
    void HideStatus()
    {
        try
        {
            this.Invoke(new MethodInvoker(HideStatusControls));
        }
        catch { }
    }

    /// <summary>
    /// Hides both designer controls but does not close any open popup.
    /// </summary>
    void HideStatusControls()
    {
        try
        {
            picMain.Visible = false;
            lblMainTitle.Visible = false;
        }
        catch { }
    }

    /// <summary>
    /// Resolves both paths in full and requires the path to start with the base folder plus a
    /// trailing separator, compared case-insensitively. With base C:\App\, C:\App\bin\a.dll passes
    /// and C:\App2\a.dll fails. Any exception returns false.
    /// </summary>
    private static bool IsInsideBaseDirectory(string path)
    {
        try
        {
            string baseDir = System.IO.Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory);
            if (baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false) { baseDir += System.IO.Path.DirectorySeparatorChar; }
            return System.IO.Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// On every close, starts the executable in the application folder if it exists. After a
    /// successful update it passes "-autorun" or "-sleep" depending on the edition; otherwise it
    /// passes no arguments. A failure to start is ignored.
    /// </summary>
    void UpdateForm_FormClosing(Object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
        try
        {
            string exePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Drasavan.exe");
            if (System.IO.File.Exists(exePath) == true)
            {
                string arguments = string.Empty;

                if (updateSucceeded == true)
                {
                    if (IsDesktopEdition())
                    {
                        arguments = @"-autorun";
                    }
                    else
                    {
                        arguments = @"-sleep";
                    }
                }

                System.Diagnostics.Process.Start(exePath, arguments);
            }
        }
        catch { }
    }

    #endregion
}
