/*
 * Holds a file group's incompatibility rules as three lists, split by how the current OS version
 * must compare to each entry. The lists are filled by the update manifest parser.
 * IsHasIncompatibleVersions checks the Equal, LessOrEqual and GreaterOrEqual lists in that order
 * and stops at the first match. Only entries tagged with the operating-system relevance take part;
 * all others are ignored. Any exception during the check yields false.
 */
using System;
using System.Collections.Generic;

namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 系统不兼容的版本号集合
    /// </summary>
    class IncompatibleVersionsEntity
    {
        /// <summary>
        /// 相等的不兼容端
        /// </summary>
        internal List<RelevanceVersionEntity> Equal { get; set; }

        /// <summary>
        /// 小于等于的不兼容端
        /// </summary>
        internal List<RelevanceVersionEntity> LessOrEqual { get; set; }

        /// <summary>
        /// 大于等于的不兼容端
        /// </summary>
        internal List<RelevanceVersionEntity> GreaterOrEqual { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        internal IncompatibleVersionsEntity()
        {
            // All three lists start non-null so the parser can Add to them directly.
            this.Equal = new List<RelevanceVersionEntity>();
            this.LessOrEqual = new List<RelevanceVersionEntity>();
            this.GreaterOrEqual = new List<RelevanceVersionEntity>();
        }

        /// <summary>
        /// 清空 不兼容端集合
        /// </summary>
        internal void Clear()
        {
            // Empties the lists but keeps the same list instances.
            this.Equal.Clear();
            this.LessOrEqual.Clear();
            this.GreaterOrEqual.Clear();
        }

        /// <summary>
        /// 判断是否存在不兼容的版本号
        /// </summary>
        /// <returns></returns>
        internal bool IsHasIncompatibleVersions()
        {
            // Starts false and stays false if an exception is swallowed, so a failed check reads
            // as compatible.
            bool tIsIv = false;
            try
            {
                //当前操作系统版本号
                string tOValue = Environment.OSVersion.Version.ToString();
                //判断相等的不兼容端
                if (this.Equal != null && this.Equal.Count > 0)
                {
                    // An entry matches when CompareVersions returns 0 between the OS version
                    // string and the entry's Version.
                    foreach (var item in this.Equal)
                    {
                        //如果是操作系统相关的不兼容性。且版本比较相等
                        if (item.RelevanceName == RelevanceNames.SystemOS && VersionComparer.CompareVersions(tOValue, item.Version) == 0)
                        {
                            tIsIv = true;
                            break;
                        }
                    }
                }

                //判断小于等于不兼容端
                if (!tIsIv && this.LessOrEqual != null && this.LessOrEqual.Count > 0)
                {
                    // Checked only when no Equal entry matched. An entry matches if
                    // CompareVersions(OS, entry) is zero or negative, meaning the OS is at or
                    // below that version.
                    foreach (var item in this.LessOrEqual)
                    {
                        //如果是操作系统相关的不兼容性。且当前操作系统版本小于等于不兼容端
                        if (item.RelevanceName == RelevanceNames.SystemOS && VersionComparer.CompareVersions(tOValue, item.Version) <= 0)
                        {
                            tIsIv = true;
                            break;
                        }
                    }
                }

                //判断大于等于不兼容端
                if (!tIsIv && this.GreaterOrEqual != null && this.GreaterOrEqual.Count > 0)
                {
                    // Reached only when neither earlier list matched. An entry matches when the OS
                    // version compares at or above it.
                    foreach (var item in this.GreaterOrEqual)
                    {
                        //如果是操作系统相关的不兼容性。且当前操作系统版本大于等于不兼容端
                        if (item.RelevanceName == RelevanceNames.SystemOS && VersionComparer.CompareVersions(tOValue, item.Version) >= 0)
                        {
                            tIsIv = true;
                            break;
                        }
                    }
                }
            }
            catch { }

            // True as soon as any single rule in any list matched.
            return tIsIv;
        }
    }

    /// <summary>
    /// 相关性的版本对象
    /// </summary>
    class RelevanceVersionEntity
    {
        /// <summary>
        /// 相关对象名称
        /// </summary>
        public RelevanceNames RelevanceName { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        internal string Version { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public RelevanceVersionEntity() { }
    }
}
