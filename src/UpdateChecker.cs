/*
 * Checks a remote source for a newer release and downloads update manifests. Both downloads try up
 * to three times with a 200 ms pause and swallow every error, returning null or an empty manifest
 * instead. ParseUpdateKind maps two fixed strings to RuleKind values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

internal static class UpdateChecker {
    internal static UpdateRequest FetchLatestRelease(bool checkForManualUpdate) {
        UpdateRequest ret = null;

        try {
            string currentVersion = ResourceStrings.GetString(-1624819673);
            string exePath;
            WebClient wc;
            string latestRelease;
            int retry;

            try {
                // Only automatic checks read the version of an executable in the base directory,
                // after three string replacements; manual checks keep the resource default.
                if (checkForManualUpdate == false) {
                    exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.GetString(-1624819671));
                    if (File.Exists(exePath)) {
                        currentVersion = FileVersionInfo.GetVersionInfo(exePath).FileVersion.Replace(ResourceStrings.GetString(-1624819643), ResourceStrings.GetString(-1624819639)).Replace(ResourceStrings.GetString(-1624819631), string.Empty).Replace(ResourceStrings.GetString(-1624819623), string.Empty);
                    }
                }
            } catch {
            }

            wc = new WebClient() {
                Encoding = Encoding.UTF8
            };

            latestRelease = string.Empty;

            for (retry = 0; retry < 3; retry++) {
                try {
                    // A five-character GUID prefix in the URL makes each request differ.
                    latestRelease = wc.DownloadString(string.Format(ResourceStrings.GetString(-1624819615), UpdateForm.GetTargetPath(), Guid.NewGuid().ToString().Substring(0, 5)));

                    if (!string.IsNullOrEmpty(latestRelease)) {
                        break;
                    }
                } catch {
                }

                // Runs after each failed or empty attempt, including the last; a success breaks
                // out first.
                Thread.Sleep(200);
            }

            if (!string.IsNullOrEmpty(latestRelease)) {
                var release = UpdateRequest.FromJson(latestRelease);

                // Accepted only with a non-empty changelog and version, a matching channel name,
                // and a lower current version. Example: "1.2.10" against "1.3" compares [1,2,10]
                // with [1,3,0] and gives -1. An empty current version yields int.MinValue, which
                // also passes.
                if (!string.IsNullOrEmpty(release.GetChangelog()) && !string.IsNullOrEmpty(release.GetVersion()) && release.GetChannel().GetName() == ResourceStrings.GetString(-1624819599) && VersionComparer.CompareVersions(currentVersion, release.GetVersion()) < 0) {
                    ret = release;
                }
            }
        } catch {
        }

        return ret;
    }

    internal static UpdateManifest FetchManifest(string url) {
        // Stays an empty manifest when every download fails or the JSON cannot be parsed.
        UpdateManifest ret = new UpdateManifest();

        try {
            WebClient wc = new WebClient() {
                Encoding = Encoding.UTF8
            };

            string str = string.Empty;

            for (int i = 0; i < 3; i++) {
                try {
                    str = wc.DownloadString(url);

                    if (!string.IsNullOrEmpty(str)) {
                        break;
                    }
                } catch {
                }

                Thread.Sleep(200);
            }

            if (!string.IsNullOrEmpty(str)) {
                ret = UpdateManifest.FromJson(str);
            }
        } catch {
        }

        return ret;
    }

    internal static RuleKind ParseUpdateKind(string str) {
        // Exact, case-sensitive match; any other string gives None.
        RuleKind ret = RuleKind.None;

        if (str == ResourceStrings.GetString(-1624819583)) {
            ret = RuleKind.Release;
        } else if (str == ResourceStrings.GetString(-1624819566)) {
            ret = RuleKind.Beta;
        }

        return ret;
    }
}
