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

    internal class MainFormNew : Form
    {
        private bool _IsRepairModel;
        private IContainer components;
        private Label lb_WaitMsg;
        private PictureBox picBox_Loading;

        internal MainFormNew(string[] args = null)
        {
            this.InitializeComponent();
            this.startArgs = args;
            if (this.IsRepairModel)
            {
                base.Text = string.Format("播客录播助手 - 修复向导", new object[0]);
            }
        }

        private void CheckAndUpdateMethod()
        {
            int num = 0;
            try
            {
                Thread.Sleep(320);
                if (this.IsRepairModel)
                {
                    this.ShowLoadingMsgView("正在查找可用于修复版本 ...", false);
                }
                else
                {
                    this.ShowLoadingMsgView("正在查找新版本 ...", false);
                }
                UpdateUnitEntity newVersion = UpdateHelper.GetNewVersion(this.IsRepairModel);
                if (newVersion == null)
                {
                    if (this.IsRepairModel)
                    {
                        this.ShowMsgAndClose("", 0xbb8);
                    }
                    else
                    {
                        this.ShowMsgAndClose("", 0xbb8);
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
                num = 1;
                VersionFilesEntity versionFiles = UpdateHelper.GetVersionFiles(string.Format("{0}?t={1}", newVersion.FilesManifest, DateTime.Now.ToString("ffff")));
                if (versionFiles != null)
                {
                    List<UpdateFilesGroupEntity> list = new List<UpdateFilesGroupEntity>();
                    foreach (UpdateFilesGroupEntity updateFilesGroupEntity in versionFiles.FileGroups)
                    {
                        if ((updateFilesGroupEntity.IncompatibleVersions == null) || !updateFilesGroupEntity.IncompatibleVersions.IsHasIncompatibleVersions())
                        {
                            UpdateFilesGroupEntity entity2 = new UpdateFilesGroupEntity
                            {
                                Site = updateFilesGroupEntity.Site,
                                IncompatibleVersions = updateFilesGroupEntity.IncompatibleVersions
                            };
                            foreach (UpdateFileEntity updateFileEntity in updateFilesGroupEntity.Files)
                            {
                                string directoryName = updateFilesGroupEntity.Site.Trim(new char[] { '/', '\\' }).Replace("/", @"\");
                                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName, updateFileEntity.Name);
                                if (!IsInsideBaseDirectory(path))
                                {
                                    continue;
                                }
                                if (File.Exists(path))
                                {
                                    string strB = HashCodeHelper.GetMd5ForFile(path);
                                    if (string.IsNullOrEmpty(strB) || (strB.ToLower() != updateFileEntity.Hash.ToLower()))
                                    {
                                        entity2.Files.Add(updateFileEntity);
                                    }
                                }
                                else
                                {
                                    entity2.Files.Add(updateFileEntity);
                                }
                            }
                            if (entity2.Files.Count > 0)
                            {
                                list.Add(entity2);
                            }
                        }
                    }
                    if (list.Count > 0)
                    {
                        if (this.IsRepairModel)
                        {
                            this.ShowLoadingMsgView("正在下载修复文件 ...", false);
                        }
                        else
                        {
                            this.ShowLoadingMsgView("正在下载更新文件 ...", false);
                        }
                        WebClient client = new WebClient
                        {
                            Proxy = null,
                            Encoding = Encoding.UTF8
                        };
                        int count = 0;
                        foreach (UpdateFilesGroupEntity entity3 in list)
                        {
                            count += entity3.Files.Count;
                        }
                        List<UpdateLocalFileEntity> list2 = new List<UpdateLocalFileEntity>();
                        int num5 = 1;
                        foreach (UpdateFilesGroupEntity entity4 in list)
                        {
                            foreach (UpdateFileEntity updateFileEntity in entity4.Files)
                            {
                                if (this.IsRepairModel)
                                {
                                    this.ShowLoadingMsgView(string.Format("正在下载修复文件[{0}/{1}] ...", num5++, count), false);
                                }
                                else
                                {
                                    this.ShowLoadingMsgView(string.Format("正在下载更新文件[{0}/{1}] ...", num5++, count), false);
                                }
                                for (int i = 0; i < 5; i++)
                                {
                                    try
                                    {
                                        string str4 = Path.Combine(KeyValueDatas.AppLocalWorkSit, "Temp", string.Format("{0}.data", Guid.NewGuid().ToString("N")));
                                        Directory.CreateDirectory(Path.GetDirectoryName(str4));
                                        client.DownloadFile(new Uri(updateFileEntity.Url), str4);
                                        if (File.Exists(str4))
                                        {
                                            if ((updateFileEntity.StType == ByStTypes.Ziped) || (updateFileEntity.StType == ByStTypes.ZipAndEncrypted))
                                            {
                                                string path = Path.Combine(KeyValueDatas.AppLocalWorkSit, "Temp", string.Format("{0}.data", Guid.NewGuid().ToString("N")));
                                                using (ZipFile file2 = new ZipFile(str4, Encoding.UTF8))
                                                {
                                                    if (updateFileEntity.StType == ByStTypes.ZipAndEncrypted)
                                                    {
                                                        file2.Password = "ZIP_PASSWORD_PLACEHOLDER";
                                                    }
                                                    foreach (ZipEntry entry in file2)
                                                    {
                                                        if (entry.FileName == updateFileEntity.Name)
                                                        {
                                                            using (FileStream stream = new FileStream(path, FileMode.Create))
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
                                                try
                                                {
                                                    System.IO.File.Delete(str4);
                                                }
                                                catch
                                                {
                                                }
                                                if (File.Exists(path))
                                                {
                                                    string str6 = HashCodeHelper.GetMd5ForFile(path);
                                                    if (str6.ToLower() == updateFileEntity.Hash.ToLower())
                                                    {
                                                        list2.Add(new UpdateLocalFileEntity
                                                        {
                                                            Site = entity4.Site,
                                                            LocalTempPath = path,
                                                            UpdateEntity = updateFileEntity
                                                        });
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        System.IO.File.Delete(path);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                string str5 = HashCodeHelper.GetMd5ForFile(str4);
                                                if (str5.ToLower() == updateFileEntity.Hash.ToLower())
                                                {
                                                    list2.Add(new UpdateLocalFileEntity
                                                    {
                                                        Site = entity4.Site,
                                                        LocalTempPath = str4,
                                                        UpdateEntity = updateFileEntity
                                                    });
                                                    break;
                                                }
                                                else
                                                {
                                                    System.IO.File.Delete(str4);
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
                        if (list2.Count != count)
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
                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        foreach (ProcessExitEntity entity6 in versionFiles.ConflictProcess)
                        {
                            string processName = entity6.ProcessName;
                            if (entity6.ProcessName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                            {
                                processName = Path.GetFileNameWithoutExtension(entity6.ProcessName);
                            }
                            if (!(string.IsNullOrEmpty(processName) || dictionary.ContainsKey(processName)))
                            {
                                dictionary.Add(processName, "/");
                            }
                        }
                        foreach (UpdateLocalFileEntity entity7 in list2)
                        {
                            if (entity7.UpdateEntity.Name.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string str10 = Path.GetFileNameWithoutExtension(entity7.UpdateEntity.Name);
                                if (!dictionary.ContainsKey(str10))
                                {
                                    dictionary.Add(str10, entity7.Site);
                                }
                            }
                        }
                        if (dictionary.Count > 0)
                        {
                            foreach (string str11 in dictionary.Keys)
                            {
                                string directoryName = dictionary[str11].Trim(new char[] { '/', '\\' }).Replace("/", @"\");
                                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName).TrimEnd(new char[] { '\\' });
                                try
                                {
                                    foreach (Process process in Process.GetProcessesByName(str11))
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
                        int num7 = 0;
                        for (int j = 0; j < list2.Count; j++)
                        {
                            if (this.IsRepairModel)
                            {
                                this.ShowLoadingMsgView(string.Format("正在应用文件修复[{0}/{1}] ...", j + 1, list2.Count), false);
                            }
                            else
                            {
                                this.ShowLoadingMsgView(string.Format("正在应用文件更新[{0}/{1}] ...", j + 1, list2.Count), false);
                            }
                            string str12 = list2[j].Site;
                            char[] chArray3 = new char[] { '/', '\\' };
                            string str13 = str12.Trim(chArray3).Replace("/", @"\");
                            string str14 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, str13, list2[j].UpdateEntity.Name);
                            if (!IsInsideBaseDirectory(str14))
                            {
                                num7++;
                                break;
                            }
                            if (File.Exists(list2[j].LocalTempPath))
                            {
                                if (File.Exists(str14))
                                {
                                    int num8 = 0;
                                    while (num8 < 5)
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(str14);
                                            break;
                                        }
                                        catch
                                        {
                                            Thread.Sleep(200);
                                            num8++;
                                        }
                                    }
                                }
                                bool flag = false;
                                for (int k = 0; k < 5; k++)
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(str14));
                                        System.IO.File.Move(list2[j].LocalTempPath, str14);
                                        try
                                        {
                                            if (list2[j].UpdateEntity.IsHide)
                                            {
                                                System.IO.File.SetAttributes(str14, System.IO.File.GetAttributes(str14) | FileAttributes.Hidden);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        flag = true;
                                        break;
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (!flag)
                                {
                                    num7++;
                                    break;
                                }
                            }
                        }
                        if (num7 <= 0)
                        {
                            num = 200;
                            if (this.IsRepairModel)
                            {
                                this.ShowMsgAndClose("", 0xbb8);
                                return;
                            }
                            this.ShowMsgAndClose("", 0xbb8);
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
                        if (this.IsRepairModel)
                        {
                            this.ShowLoadingMsgView("修复失败，请稍后重试。", true);
                            return;
                        }
                        this.ShowLoadingMsgView("更新失败，请稍后重试。", true);
                    }
                    else
                    {
                        if (this.IsRepairModel)
                        {
                            this.ShowMsgAndClose("", 0xbb8);
                            return;
                        }
                        this.ShowMsgAndClose("", 0xbb8);
                        return;
                    }
                    return;
                }
            }
            catch
            {
                if (this.IsRepairModel)
                {
                    this.ShowMsgAndClose("", 0xbb8);
                    return;
                }
                this.ShowMsgAndClose("", 0xbb8);
                return;
            }
            if (num > 0)
            {
                if (this.IsRepairModel)
                {
                    this.ShowMsgAndClose("", 0xbb8);
                }
                else
                {
                    this.ShowMsgAndClose("", 0xbb8);
                }
            }
            else if (this.IsRepairModel)
            {
                this.ShowMsgAndClose("", 0xbb8);
            }
            else
            {
                this.ShowMsgAndClose("", 0xbb8);
            }
        }

        private void CloseLoadingMsgView()
        {
            MethodInvoker method = null;
            try
            {
                if (method == null)
                {
                    method = delegate
                    {
                        try
                        {
                            this.picBox_Loading.Visible = false;
                            this.lb_WaitMsg.Visible = false;
                        }
                        catch
                        {
                        }
                        return;
                    };
                }
                base.Invoke(method);
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainFormNew));
            this.lb_WaitMsg = new Label();
            this.picBox_Loading = new PictureBox();
            ((ISupportInitialize) this.picBox_Loading).BeginInit();
            base.SuspendLayout();
            this.lb_WaitMsg.AutoSize = true;
            this.lb_WaitMsg.ForeColor = Color.FromArgb(0x40, 0x40, 0x40);
            this.lb_WaitMsg.Location = new Point(0x35, 20);
            this.lb_WaitMsg.Name = "lb_WaitMsg";
            this.lb_WaitMsg.Size = new Size(0x89, 12);
            this.lb_WaitMsg.TabIndex = 0x16;
            this.lb_WaitMsg.Text = "正在联系更新服务器 ...";
            this.picBox_Loading.Image = DorleNex.Updater.Properties.Resources.Loading_A;
            this.picBox_Loading.Location = new Point(0x10, 0x12);
            this.picBox_Loading.Name = "picBox_Loading";
            this.picBox_Loading.Size = new Size(0x20, 0x10);
            this.picBox_Loading.TabIndex = 0x15;
            this.picBox_Loading.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(310, 0x34);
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

        private void MainFormNew_Load(object sender, EventArgs e)
        {
            this.threadCheckAndUpdate = new Thread(new ThreadStart(this.CheckAndUpdateMethod)) {
                IsBackground = true
            };
            this.threadCheckAndUpdate.Start();
        }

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

        private void ShowLoadingMsgView(string msgValue, bool isShowTextOnly = false)
        {
            MethodInvoker method = null;
            try
            {
                if (method == null)
                {
                    method = delegate
                    {
                        try
                        {
                            if (isShowTextOnly)
                            {
                                this.picBox_Loading.Visible = false;
                                this.lb_WaitMsg.Location = new Point(this.picBox_Loading.Location.X - 2, this.lb_WaitMsg.Location.Y);
                            }
                            else
                            {
                                this.lb_WaitMsg.Location = new Point(0x35, this.lb_WaitMsg.Location.Y);
                                this.picBox_Loading.Visible = true;
                            }
                            this.lb_WaitMsg.Text = msgValue;
                            this.lb_WaitMsg.Visible = true;
                        }
                        catch
                        {
                        }
                        return;
                    };
                }
                base.Invoke(method);
            }
            catch
            {
            }
        }

        private void ShowMsgAndClose(string msgValue, int waitTime = 0xbb8)
        {
            this.ShowLoadingMsgView(msgValue, true);
            new Thread(delegate () {
                MethodInvoker method = null;
                try
                {
                    Thread.Sleep(waitTime);
                    if (method == null)
                    {
                        method = delegate
                        {
                            try
                            {
                                this.Close();
                            }
                            catch
                            {
                            }
                            return;
                        };
                    }
                    base.Invoke(method);
                }
                catch
                {
                }
                return;
            }) { IsBackground = true }.Start();
        }

        private Thread threadCheckAndUpdate { get; set; }

        private string[] startArgs { get; set; }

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
