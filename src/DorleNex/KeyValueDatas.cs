/*
 * Central static store of the application's fixed server addresses, derived paths, shared objects
 * and the working data directory. The static constructor runs on first access to any non-constant
 * member. It creates the shared random generator and records the start time. It then resolves the
 * working directory: a registry value is used only if that directory exists or can be created and
 * is writable, otherwise the default per-user folder is used. The result is expanded to a full
 * path and written to the trace log. The two cache-directory properties are not set anywhere in
 * this class.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace DorleNex
{
    /// <summary>
    /// 主程序使用到的Key数值集合
    /// </summary>
    [System.CMData("7202")]
    static class KeyValueDatas
    {
        #region 固定字段

        /// <summary>
        /// 基本主站URL
        /// </summary>
        internal const string BaseUrl = "http://www.mediahub.example/";

        /// <summary>
        /// 基本录播管理服务器URL
        /// </summary>
        internal const string BaseUrl_Ndms = "http://ndms.mediahub.example/";

        /// <summary>
        /// 版权统计接口主域名
        /// </summary>
        internal const string BaseUrl_Apis = "http://ctapis.mediahub.example/";

        /// <summary>
        /// 程序集停用时间
        /// </summary>
        internal const string AssemblyDisableTime = "2019/05/31 23:59:59";

        #endregion

        #region 特殊路径

        /// <summary>
        /// 当前软件工作缓存数据目录
        /// </summary>
        internal static string AppLocalWorkSit { get; set; }

        /// <summary>
        /// 当前软件工作缓存数据目录(默认)
        /// </summary>
        internal static string AppLocalWorkSit_Default
        {
            // Computed on every read by joining the per-user local application data folder with a
            // fixed subfolder name. Nothing here creates the folder; the static constructor falls
            // back to this value when no usable registry path exists.
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxlaLioRCE"); }
        }

        /// <summary>
        /// 主程序缓存数据目录
        /// </summary>
        internal static string IxlaLioRecCache { get; set; }

        /// <summary>
        /// 主程序缓存数据目录(最大)
        /// </summary>
        internal static string IxlaLioRecCache_Max { get; set; }

        /// <summary>
        /// 智盟播放器安装目录
        /// </summary>
        internal static string SmyPlayAppPath
        {
            // Resolved against the application domain's base directory, so the path follows where
            // the program runs from, not the current working directory. The file is not checked
            // for existence.
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmyPlayer.exe"); }
        }

        #endregion

        #region 通用常用数值

        /// <summary>
        /// 请求数据的UserAgent
        /// </summary>
        internal static string WebRequest_UserAgent
        {
            // The same fixed string is returned on every read.
            get { return @"Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko"; }
        }

        #endregion

        #region 一些全局数据对象

        /// <summary>
        /// 一个全局可用的随机数对象
        /// </summary>
        internal static Random GlobalRandom { get; private set; }

        /// <summary>
        /// 桌面版程序启动时间
        /// </summary>
        internal static DateTime AppStartTime { get; private set; }

        #endregion


        #region 公共变量

        /// <summary>
        /// 程序是否开机自动启动
        /// </summary>
        internal static bool IsStartWithSystem { get; set; }

        #endregion

        /// <summary>
        /// 静态构造函数
        /// </summary>
        [System.AMData("6954")]
        static KeyValueDatas()
        {
            //随机数对象
            try
            {
                // Created once and shared, so callers draw from a single clock-seeded sequence
                // instead of building their own generators.
                GlobalRandom = new Random();
            }
            catch { }

            //程序启动时间
            try
            {
                // Records when the static constructor ran, which is the first use of a
                // non-constant member, not necessarily process start.
                AppStartTime = DateTime.Now;
            }
            catch { }

            //工作缓存目录
            try
            {
                // Stays null if the registry read throws. Registry.GetValue returns null when the
                // key itself is missing, and the ToString call then throws into the empty catch.
                string tCPath = null;
                // Read before the registry lookup so the fallback path is ready if every later
                // step fails.
                string tLCPath = AppLocalWorkSit_Default;
                try
                {
                    tCPath = Registry.GetValue("HKEY_CURRENT_USER\\Software\\IxlaLioRCE", "LocalWorkSit", String.Empty).ToString();
                }
                catch { }
                try
                {
                    // An empty or unreadable registry value skips straight to the default path.
                    if (!String.IsNullOrEmpty(tCPath))
                    {
                        if (!Directory.Exists(tCPath))
                        {
                            // If creation throws (for example an invalid drive or denied access),
                            // the catch leaves AppLocalWorkSit unset and the default is used
                            // instead.
                            Directory.CreateDirectory(tCPath);
                        }
                        //文件夹存在。并且可以在其中写入文件才赋值
                        if (Directory.Exists(tCPath))
                        {
                            // Assigned only when the helper confirms a file can be written there.
                            // An existing but read-only folder therefore still falls back to the
                            // default.
                            if (MyTools.Functions.IsDirectoryCanWriteFile(tCPath))
                            {
                                KeyValueDatas.AppLocalWorkSit = tCPath;
                            }
                        }
                    }
                }
                catch { }
                // The default directory is assigned without being created or tested for write
                // access.
                if (string.IsNullOrEmpty(KeyValueDatas.AppLocalWorkSit))
                {
                    KeyValueDatas.AppLocalWorkSit = tLCPath;
                }
                //格式转换一下，防止出现Z:\DorleNex,用户不知道什么情况的问题。与录播姬的问题一样
                KeyValueDatas.AppLocalWorkSit = new DirectoryInfo(KeyValueDatas.AppLocalWorkSit).FullName;
            }
            catch { }
            // Runs outside the try blocks, so it logs even if resolution threw. In that case the
            // value may still be unnormalized or null.
            TraceLog.WriteLine(String.Format("程序工作数据存储目录：{0}", KeyValueDatas.AppLocalWorkSit));
        }
    }
}
