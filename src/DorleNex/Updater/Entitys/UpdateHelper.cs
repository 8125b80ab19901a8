/*
 * Fetches update metadata over HTTP with WebClient. GetNewVersion downloads the latest-version XML
 * and parses it with UpdateUnitEntity.GetUpdateEntity. It returns the entry only when it names the
 * expected product, has a version and a manifest, and is newer than the local executable's file
 * version; otherwise it returns null. GetVersionFiles downloads a file-manifest XML from a given
 * URL and parses it with VersionFilesEntity.GetFilesEntity. Both methods try the download up to
 * three times, sleeping 200 ms after each failed attempt, and swallow exceptions raised while
 * downloading or parsing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using System.Diagnostics;
using Ionic.Zip;
using DorleNex.Updater.Entitys;

namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 更新帮助类
    /// </summary>
    internal static class UpdateHelper
    {
        /// <summary>
        /// 获取全部新版本
        /// </summary>
        internal static UpdateUnitEntity GetNewVersion(bool isRepairModel = false)
        {
            // Stays null unless every check below passes, so a null result means either no newer
            // version or a failure somewhere along the way.
            UpdateUnitEntity newUnit = null;
            try
            {
                //真实版本号
                string realProductVersion = "0.0.0.0";
                try
                {
                    if (!isRepairModel)
                    {
                        string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BKLiveREC.exe");
                        if (File.Exists(exePath)) { realProductVersion = FileVersionInfo.GetVersionInfo(exePath).FileVersion.Replace("build", ".").Replace("-", "").Replace(" ", ""); }
                    }
                }
                catch
                {
                }
                // Proxy = null sends the request without any system proxy, and UTF8 is used to
                // decode the downloaded XML text.
                WebClient tWebClient = new WebClient() { Proxy = null, Encoding = System.Text.Encoding.UTF8 };
                string lastVersionXml = "";
                for (int z = 0; z < 3; z++)
                {
                    try
                    {
                        // Appends five characters of a fresh GUID as a query value so each request
                        // URL differs, which keeps HTTP caches from returning an earlier copy.
                        lastVersionXml = tWebClient.DownloadString(string.Format("{0}?t={1}", Properties.Resources.LastVersionXmlUrl, Guid.NewGuid().ToString().Substring(0, 5)));
                        // An empty response counts as a failure and is retried in the same way as
                        // an exception.
                        if (!string.IsNullOrEmpty(lastVersionXml)) { break; }
                    }
                    catch
                    {
                    }
                    // Runs after each failed or empty attempt, including the third, so a total
                    // failure adds 600 ms of sleep on top of the request time.
                    System.Threading.Thread.Sleep(200);
                }
                tWebClient.Dispose();
                if (!string.IsNullOrEmpty(lastVersionXml))
                {
                    UpdateUnitEntity lastUnit = UpdateUnitEntity.GetUpdateEntity(lastVersionXml);
                    // All four checks must hold: a manifest URL and a version are present, the
                    // product name matches exactly (case-sensitive), and the local version
                    // compares lower than the server one. Equal versions are not offered.
                    if (!string.IsNullOrEmpty(lastUnit.FilesManifest) && !string.IsNullOrEmpty(lastUnit.Version)
                        && lastUnit.Product.GenericName == "BKLiveREC" && VersionComparer.CompareVersions(realProductVersion, lastUnit.Version) < 0)
                    {
                        newUnit = lastUnit;
                    }
                }
            }
            catch
            {
            }
            return newUnit;
        }
        /// <summary>
        /// 获取新版本文件清单
        /// </summary>
        internal static VersionFilesEntity GetVersionFiles(string filesUrl)
        {
            // Created before the try so callers get an empty manifest object rather than null when
            // the download or parsing fails.
            VersionFilesEntity versionFiles = new VersionFilesEntity();
            try
            {
                WebClient tWebClient = new WebClient() { Proxy = null, Encoding = System.Text.Encoding.UTF8 };
                string lastFilesXml = "";
                for (int z = 0; z < 3; z++)
                {
                    try
                    {
                        // The URL is used exactly as given, without the cache-busting query that
                        // GetNewVersion adds.
                        lastFilesXml = tWebClient.DownloadString(filesUrl);
                        if (!string.IsNullOrEmpty(lastFilesXml)) { break; }
                    }
                    catch
                    {
                    }
                    System.Threading.Thread.Sleep(200);
                }
                tWebClient.Dispose();
                if (!string.IsNullOrEmpty(lastFilesXml))
                {
                    // Replaces the empty default only when some text was downloaded.
                    versionFiles = VersionFilesEntity.GetFilesEntity(lastFilesXml);
                }
            }
            catch
            {
            }
            return versionFiles;
        }
    }
}
