/*
 * Runs the whole updater window against a release published by StandIn and checks what lands in
 * the program folder. Plain, zipped and password-zipped files and a file in a site subfolder are
 * installed. Repair mode installs a release that is not newer. A download that does not match its
 * manifest hash fails the update and leaves the installed file unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DorleNex.Updater.Tests
{
    /// <summary>
    /// 每项工作一个测试：MainFormNew 以 Application.Run 运行，对着更新服务器替身
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void UpdateLandsANewerReleaseAndCloses()
        {
            var files = new Dictionary<string, string>
            {
                { "job-plain.txt", "plain" }, { "job-zip.txt", "zipped" }, { "job-secret.txt", "zipped with password" },
                { "JobSite/job-site.txt", "in a site" }
            };
            try
            {
                // The two name lists tell the server script which files to publish zipped and
                // which zipped with a password, so every file type is covered.
                using (new StandIn("9.1.0.0", files, new[] { "job-zip.txt" }, new[] { "job-secret.txt" }))
                {
                    // Item1 true means the window closed by itself, with no failure text shown.
                    Assert.True(Sandbox.RunWindow(null).Item1);
                }
                foreach (var file in files)
                {
                    // JobSite/job-site.txt must land in its subfolder, because the folder name
                    // acts as the file's Site.
                    Assert.Equal(file.Value, File.ReadAllText(Sandbox.InBase(file.Key)));
                }
            }
            finally
            {
                // Deleting JobSite removes the whole subfolder; Remove also clears the work Temp
                // folder.
                Sandbox.Remove(files.Keys.Append("JobSite").ToArray());
            }
        }

        [Fact]
        public void RepairAppliesAReleaseThatIsNotNewer()
        {
            // 已安装的 BKLiveREC.exe 文件版本为 1.0.0.0（本程序的版本）
            File.Copy(typeof(MainFormNew).Assembly.Location, Sandbox.InBase("BKLiveREC.exe"), true);
            try
            {
                using (new StandIn("1.0.0.0", new Dictionary<string, string> { { "job-repair.txt", "repaired" } }))
                {
                    // A normal run sees no newer version, closes, and installs nothing.
                    Assert.True(Sandbox.RunWindow(null).Item1);
                    Assert.False(File.Exists(Sandbox.InBase("job-repair.txt")));

                    // With -repair the same release is installed even though its version is not
                    // newer.
                    Assert.True(Sandbox.RunWindow(new[] { "-repair" }).Item1);
                    Assert.Equal("repaired", File.ReadAllText(Sandbox.InBase("job-repair.txt")));
                }
            }
            finally
            {
                Sandbox.Remove("BKLiveREC.exe", "job-repair.txt");
            }
        }

        [Fact]
        public void FailedDownloadLeavesTheInstalledFile()
        {
            File.WriteAllText(Sandbox.InBase("job-failed.txt"), "installed");
            try
            {
                using (var server = new StandIn("9.2.0.0", new Dictionary<string, string> { { "job-failed.txt", "new" } }))
                {
                    // 下载到的内容与清单中的 MD5 不符
                    File.WriteAllText(server.Published("BKLiveREC/9.2.0.0/files/job-failed.txt"), "broken");
                    // The window shows failure text, so RunWindow closes it and Item1 is false;
                    // the message is checked through Item2.
                    var result = Sandbox.RunWindow(null);
                    Assert.Equal("更新失败，更新数据不完整。", result.Item2);
                    // 校验失败的下载不留在工作目录中
                    Assert.Empty(Directory.GetFiles(Path.Combine(Sandbox.WorkDir, "Temp")));
                }
                // Checked after the server has stopped: the installed content survives the failed
                // update.
                Assert.Equal("installed", File.ReadAllText(Sandbox.InBase("job-failed.txt")));
            }
            finally
            {
                Sandbox.Remove("job-failed.txt");
            }
        }
    }
}
