/*
 * Pins the parsing rules of VersionComparer, UpdateUnitEntity, VersionFilesEntity and
 * IncompatibleVersionsEntity using inline XML, with no server or window. The expected values show
 * how missing, blank or invalid parts are handled: dropped, defaulted or left null.
 */
using System;
using System.Linq;
using DorleNex.Updater.Entitys;
using Xunit;

namespace DorleNex.Updater.Tests
{
    /// <summary>
    /// 版本比较与两个 XML 文件的解析规则
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CompareVersionsComparesPartsAsNumbers()
        {
            // Parts compare as integers, so 10 beats 9; an ordinal string comparison would rank
            // "1.10" below "1.9".
            Assert.Equal(1, VersionComparer.CompareVersions("1.10", "1.9"));
            Assert.Equal(-1, VersionComparer.CompareVersions("1.2", "1.2.0.1"));
            // Extra trailing zero parts do not make versions differ.
            Assert.Equal(0, VersionComparer.CompareVersions("1.2", "1.2.0"));
            // A non-numeric part counts as zero, so 1.x equals 1.0.
            Assert.Equal(0, VersionComparer.CompareVersions("1.x", "1.0"));
            // An empty version yields int.MinValue, which lies outside the -1..1 range of the
            // ordinary results.
            Assert.Equal(int.MinValue, VersionComparer.CompareVersions("", "1.0"));
        }

        [Fact]
        public void GetUpdateEntityReadsTheFirstUpdateNode()
        {
            // Only the first Update element is read; the Other element before it and the second
            // Update (B, 3.0) are ignored.
            UpdateUnitEntity entity = UpdateUnitEntity.GetUpdateEntity(
                "<r><Other/><Update><Name>A</Name><Product><GenericName>BKLiveREC</GenericName><ReleaseData>2026-12-01</ReleaseData></Product>" +
                "<Version>2.0</Version><FilesManifest>http://m/</FilesManifest>" +
                "<Description><TextLine>  one  </TextLine><TextLine> </TextLine><TextLine>two</TextLine></Description></Update>" +
                "<Update><Name>B</Name><Version>3.0</Version></Update></r>");
            Assert.Equal("A", entity.Name);
            Assert.Equal("2.0", entity.Version);
            Assert.Equal("http://m/", entity.FilesManifest);
            Assert.Equal("BKLiveREC", entity.Product.GenericName);
            // ReleaseData is parsed into a DateTime with no time part.
            Assert.Equal(new DateTime(2026, 12, 1), entity.Product.ReleaseData);
            // Description lines are trimmed and whitespace-only lines are dropped, so three
            // TextLine elements give two entries.
            Assert.Equal(new[] { "one", "two" }, entity.Description);

            // Malformed XML still gives an entity: Version stays null and Description is an empty
            // list, not null.
            UpdateUnitEntity broken = UpdateUnitEntity.GetUpdateEntity("<r><Update>");
            Assert.Null(broken.Version);
            Assert.Empty(broken.Description);
        }

        [Fact]
        public void GetFilesEntityKeepsCompleteFilesAndReadsTheirAttributes()
        {
            // Valid entries are mixed with incomplete ones that the assertions below expect to be
            // dropped: a blank process name, files missing a url, name, hash or size, and a group
            // left with no complete file.
            VersionFilesEntity entity = VersionFilesEntity.GetFilesEntity(
                "<r><ConflictProcess><Process ExitType='AutoKill'>a.exe</Process><Process ExitType='WaitUserExit'>b</Process>" +
                "<Process ExitType='Other'>c</Process><Process> </Process></ConflictProcess>" +
                "<Files Site='/'>" +
                "<File Name='ok' Hash='H' Size='12' StType='2' SkNum='7' Hide='True'>http://f/ok</File>" +
                "<File Name='nourl' Hash='H' Size='1'> </File>" +
                "<File Hash='H' Size='1'>http://f/noname</File>" +
                "<File Name='nohash' Size='1'>http://f/nohash</File>" +
                "<File Name='nosize' Hash='H'>http://f/nosize</File>" +
                "<IncompatibleVersions><Equal RelevanceName='SystemOS'>6.1</Equal><LessOrEqual RelevanceName='Browser'>5.0</LessOrEqual>" +
                "<GreaterOrEqual RelevanceName='SystemOS'>10.0</GreaterOrEqual><Equal> </Equal></IncompatibleVersions></Files>" +
                "<Files_1 Site='Sub'><File Name='x' Hash='H' Size='bad'>http://f/x</File></Files_1>" +
                "<Files Site='Empty'><File Name='nourl' Hash='H' Size='1'></File></Files></r>");

            // The unknown ExitType 'Other' maps to Default, and the blank Process is dropped,
            // leaving three entries.
            Assert.Equal(new[] { ProcessExitType.AutoKill, ProcessExitType.WaitUserExit, ProcessExitType.Default },
                entity.ConflictProcess.Select(p => p.ExitType).ToArray());
            // A Files_1 element also counts as a group; the Empty group is absent because its only
            // file has no url.
            Assert.Equal(new[] { "/", "Sub" }, entity.FileGroups.Select(g => g.Site));
            // Of the five files in the first group only 'ok' has a name, hash, size and a
            // non-blank url, so Single succeeds.
            UpdateFileEntity file = entity.FileGroups[0].Files.Single();
            Assert.Equal("http://f/ok", file.Url);
            // StType 2 maps to ZipAndEncrypted through the ByStTypes values.
            Assert.Equal(ByStTypes.ZipAndEncrypted, file.StType);
            Assert.Equal(7, file.SkNum);
            Assert.Equal(12, file.Size);
            Assert.True(file.IsHide);
            // A Size that is present but not a number becomes 0 and keeps the file, unlike the
            // missing Size of 'nosize'.
            Assert.Equal(0, entity.FileGroups[1].Files.Single().Size);

            IncompatibleVersionsEntity versions = entity.FileGroups[0].IncompatibleVersions;
            // The blank Equal entry is dropped, leaving only the 6.1 entry.
            Assert.Equal("6.1", versions.Equal.Single().Version);
            Assert.Equal(RelevanceNames.SystemOS, versions.Equal.Single().RelevanceName);
            // An unknown RelevanceName such as Browser becomes RelevanceNames.Default instead of
            // dropping the entry.
            Assert.Equal(RelevanceNames.Default, versions.LessOrEqual.Single().RelevanceName);
            Assert.Equal("10.0", versions.GreaterOrEqual.Single().Version);
        }

        [Fact]
        public void IncompatibleVersionsMatchThisMachinesOsVersion()
        {
            // The rules are built from the running machine's OS version, so every case holds
            // whatever that version is.
            Version os = Environment.OSVersion.Version;
            Func<RelevanceNames, string, RelevanceVersionEntity> entry = (name, version) => new RelevanceVersionEntity { RelevanceName = name, Version = version };

            var equal = new IncompatibleVersionsEntity();
            // An Equal entry with the exact OS version makes the set incompatible.
            equal.Equal.Add(entry(RelevanceNames.SystemOS, os.ToString()));
            Assert.True(equal.IsHasIncompatibleVersions());

            var less = new IncompatibleVersionsEntity();
            // Major+1 is above the OS version (10.0.x gives "11"), so LessOrEqual matches.
            less.LessOrEqual.Add(entry(RelevanceNames.SystemOS, (os.Major + 1).ToString()));
            Assert.True(less.IsHasIncompatibleVersions());

            var greater = new IncompatibleVersionsEntity();
            // 0.1 is below any real OS version, so GreaterOrEqual matches.
            greater.GreaterOrEqual.Add(entry(RelevanceNames.SystemOS, "0.1"));
            Assert.True(greater.IsHasIncompatibleVersions());

            var lessOrEqual = new IncompatibleVersionsEntity();
            // Both bounds are inclusive: LessOrEqual and GreaterOrEqual match an equal version.
            lessOrEqual.LessOrEqual.Add(entry(RelevanceNames.SystemOS, os.ToString()));
            Assert.True(lessOrEqual.IsHasIncompatibleVersions());

            var greaterOrEqual = new IncompatibleVersionsEntity();
            greaterOrEqual.GreaterOrEqual.Add(entry(RelevanceNames.SystemOS, os.ToString()));
            Assert.True(greaterOrEqual.IsHasIncompatibleVersions());

            var other = new IncompatibleVersionsEntity();
            // An Equal entry with RelevanceName Default does not match, even with the exact OS
            // version; LessOrEqual 0.1 is below the OS, so the result is false.
            other.Equal.Add(entry(RelevanceNames.Default, os.ToString()));
            other.LessOrEqual.Add(entry(RelevanceNames.SystemOS, "0.1"));
            Assert.False(other.IsHasIncompatibleVersions());
        }
    }
}
