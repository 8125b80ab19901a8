/*
 * Tests how the updater picks a release and which files it downloads, against a StandIn server
 * whose published XML is edited between checks. A file deleted from the server proves it was never
 * requested, because a failed download fails the whole update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DorleNex.Updater.Entitys;
using Xunit;

namespace DorleNex.Updater.Tests
{
    /// <summary>
    /// 查找新版本与选择下载文件的规则，对着更新服务器替身
    /// </summary>
    public class UpdateRuleTests
    {
        [Fact]
        public void GetNewVersionIgnoresOtherProductsAndReleasesWithoutManifest()
        {
            using (var server = new StandIn("9.3.0.0", new Dictionary<string, string> { { "rule.txt", "x" } }))
            {
                string lastVersion = server.Published("BKLiveREC/LastVersion.xml");
                // The published release matches the product name and has a manifest, so it is
                // returned.
                Assert.Equal("9.3.0.0", UpdateHelper.GetNewVersion().Version);

                // Changing GenericName makes the release belong to another product, which
                // GetNewVersion skips.
                server.EditXml(lastVersion, doc => doc.Descendants("GenericName").Single().Value = "OtherProduct");
                Assert.Null(UpdateHelper.GetNewVersion());

                server.EditXml(lastVersion, doc =>
                {
                    doc.Descendants("GenericName").Single().Value = "BKLiveREC";
                    // A release without FilesManifest is skipped as well.
                    doc.Descendants("FilesManifest").Single().Remove();
                });
                Assert.Null(UpdateHelper.GetNewVersion());
            }
            // Once the server has stopped, the call returns null instead of throwing.
            Assert.Null(UpdateHelper.GetNewVersion(true));
        }

        [Fact]
        public void OnlyCompatibleChangedFilesInsideTheProgramFolderAreDownloaded()
        {
            // The installed copy already matches, so this file must be skipped as unchanged.
            File.WriteAllText(Sandbox.InBase("rule-same.txt"), "same");
            var files = new Dictionary<string, string>
            {
                { "rule-new.txt", "new" }, { "rule-same.txt", "same" },
                { "RuleOut/rule-out.txt", "outside" }, { "RuleOld/rule-old.txt", "incompatible" }
            };
            try
            {
                using (var server = new StandIn("9.4.0.0", files))
                {
                    server.EditXml(server.FilesXml, doc =>
                    {
                        Func<string, XElement> group = site => doc.Root.Elements("Files").Single(g => (string)g.Attribute("Site") == site);
                        // A Site that climbs out with ../ points outside the program folder, and
                        // that group must be ignored.
                        group("RuleOut").SetAttributeValue("Site", "../rule-outside");
                        // An Equal rule with this machine's OS version makes the RuleOld group
                        // incompatible.
                        group("RuleOld").Add(new XElement("IncompatibleVersions",
                            new XElement("Equal", new XAttribute("RelevanceName", "SystemOS"), Environment.OSVersion.Version.ToString())));
                    });
                    // 这三个文件若被下载，下载失败会使整次更新失败
                    foreach (string name in new[] { "rule-same.txt", "RuleOut/rule-out.txt", "RuleOld/rule-old.txt" })
                    {
                        File.Delete(server.Published("BKLiveREC/9.4.0.0/files/" + name));
                    }
                    // Closing by itself shows that none of the three deleted files was requested.
                    Assert.True(Sandbox.RunWindow(null).Item1);
                }
                Assert.Equal("new", File.ReadAllText(Sandbox.InBase("rule-new.txt")));
                // Nothing was written outside the program folder or for the incompatible group.
                Assert.False(Directory.Exists(Sandbox.InBase("../rule-outside")));
                Assert.False(Directory.Exists(Sandbox.InBase("RuleOld")));
            }
            finally
            {
                // Only the two root files need removal, since the other groups never reached the
                // program folder.
                Sandbox.Remove("rule-same.txt", "rule-new.txt");
            }
        }
    }
}
