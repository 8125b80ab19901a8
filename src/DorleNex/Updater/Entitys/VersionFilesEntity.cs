/*
 * Turns an update manifest XML string into the processes that must exit before updating and the
 * groups of files to download. Only direct children of the root element are examined.
 * ConflictProcess children become exit entries, and each Files or Files_1 element becomes a file
 * group with its own incompatibility rules. Groups with no valid file are dropped. The parse sits
 * inside one catch-all, so malformed XML or a mid-parse error returns whatever was collected up to
 * that point, never null.
 */
using System;
using System.Collections.Generic;

namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 版本需要更新的文件实体类
    /// </summary>
    class VersionFilesEntity
    {
        /// <summary>
        /// 冲突进程信息
        /// </summary>
        internal List<ProcessExitEntity> ConflictProcess { get; set; }

        /// <summary>
        /// 更新文件集合
        /// </summary>
        internal List<UpdateFilesGroupEntity> FileGroups { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        internal VersionFilesEntity()
        {
            // Both lists start empty, so callers can iterate the result even when parsing failed.
            this.ConflictProcess = new List<ProcessExitEntity>();
            this.FileGroups = new List<UpdateFilesGroupEntity>();
        }

        /// <summary>
        /// 返回对象实体数据信息
        /// </summary>
        /// <param name="xmlData">系统半发过来的XML格式的版本更新文件详细信息</param>
        /// <returns></returns>
        internal static VersionFilesEntity GetFilesEntity(string xmlData)
        {
            // Created before the try so the method always has an object to return.
            var tEntity = new VersionFilesEntity();
            try
            {
                var xmlDoc = new System.Xml.XmlDocument();
                // Throws on malformed XML; the outer catch then returns the empty entity.
                xmlDoc.LoadXml(xmlData);
                // Nodes with other names, including comment and text nodes, match no branch and
                // are skipped.
                foreach (System.Xml.XmlNode itemNode in xmlDoc.DocumentElement)
                {
                    //冲突进程
                    if (itemNode.Name == "ConflictProcess")
                    {
                        foreach (System.Xml.XmlNode child in itemNode.ChildNodes)
                        {
                            //先行处理，软件搜索进程名并进行操作
                            if (child.Name == "Process")
                            {
                                // Whitespace-only names are ignored after trimming.
                                string tPName = child.InnerText.Trim();
                                if (!string.IsNullOrEmpty(tPName))
                                {
                                    // Starts as Default, so a missing ExitType attribute leaves
                                    // the default exit behaviour.
                                    var tProcessExitEntity = new ProcessExitEntity() { ProcessName = tPName,
                                         ExitType=ProcessExitType.Default};
                                    //进程退出类型
                                    if (child.Attributes["ExitType"] != null)
                                    {
                                        // Matching is exact and case-sensitive after trimming. For
                                        // example, "autokill" or an unknown word falls to Default.
                                        switch (child.Attributes["ExitType"].Value.Trim())
                                        {
                                            case "AutoKill":
                                                tProcessExitEntity.ExitType = ProcessExitType.AutoKill;
                                                break;

                                            case "WaitUserExit":
                                                tProcessExitEntity.ExitType = ProcessExitType.WaitUserExit;
                                                break;

                                            default:
                                                tProcessExitEntity.ExitType = ProcessExitType.Default;
                                                break;
                                        }
                                    }
                                    // Duplicates are not filtered; the same process listed twice
                                    // yields two entries.
                                    tEntity.ConflictProcess.Add(tProcessExitEntity);
                                }
                            }
                        }
                    }
                    //更新文件集合
                    else if (itemNode.Name == "Files" || itemNode.Name == "Files_1")
                    {
                        //实体对象
                        var tFilesGroupEntity = new UpdateFilesGroupEntity();
                        //所属站点
                        if (itemNode.Attributes["Site"] != null)
                        {
                            // Optional; Site stays null when the attribute is absent.
                            tFilesGroupEntity.Site = itemNode.Attributes["Site"].Value.Trim();
                        }
                        //循环节点
                        foreach (System.Xml.XmlNode child in itemNode.ChildNodes)
                        {
                            //文件节点信息
                            if (child.Name == "File")
                            {
                                //更新文件详细
                                var tUpdateFileEntity = new UpdateFileEntity();
                                // The download URL comes from the element text, not from an
                                // attribute.
                                tUpdateFileEntity.Url = child.InnerText.Trim();
                                //必填信息不能丢
                                if (!string.IsNullOrEmpty(tUpdateFileEntity.Url)
                                    && child.Attributes["Name"] != null && child.Attributes["Hash"] != null && child.Attributes["Size"] != null)
                                {
                                    // Reached only when the URL and the Name, Hash and Size
                                    // attributes are all present. A File missing any of them is
                                    // skipped silently.
                                    tUpdateFileEntity.Name = child.Attributes["Name"].Value.Trim();
                                    tUpdateFileEntity.Hash = child.Attributes["Hash"].Value.Trim();
                                    // Converted with ToLongEx, which is given 0 as its fallback
                                    // argument.
                                    tUpdateFileEntity.Size = child.Attributes["Size"].Value.Trim().ToLongEx(0);
                                    //安装类型
                                    if (child.Attributes["StType"] != null)
                                    {
                                        // The integer is cast straight to the enum, so an
                                        // undefined number becomes a ByStTypes value without any
                                        // range check.
                                        tUpdateFileEntity.StType = (ByStTypes)child.Attributes["StType"].Value.ToIntEx(0);
                                    }
                                    //安装顺序
                                    if (child.Attributes["SkNum"] != null)
                                    {
                                        // Optional install-order number; it stays 0 when the
                                        // attribute is absent.
                                        tUpdateFileEntity.SkNum = child.Attributes["SkNum"].Value.ToIntEx(0);
                                    }
                                    //是否隐藏
                                    if (child.Attributes["Hide"] != null)
                                    {
                                        // Optional; IsHide stays false when the attribute is
                                        // absent.
                                        tUpdateFileEntity.IsHide = child.Attributes["Hide"].Value.ToBoolEx(false);
                                    }

                                    //添加集合
                                    tFilesGroupEntity.Files.Add(tUpdateFileEntity);
                                }
                            }
                            //不兼容端信息
                            else if (child.Name == "IncompatibleVersions")
                            {
                                //等于
                                System.Xml.XmlNodeList tElements = child.SelectNodes("Equal");
                                // A relative SelectNodes name picks only direct children of the
                                // IncompatibleVersions element.
                                if (tElements != null && tElements.Count > 0)
                                {
                                    foreach (System.Xml.XmlNode item in tElements)
                                    {
                                        // Entries with blank text are skipped, so each stored
                                        // Version is non-empty and trimmed.
                                        if (!string.IsNullOrEmpty(item.InnerText) && item.InnerText.Trim().Length > 0)
                                        {
                                            //关联对象名称
                                            RelevanceNames tRelevanceName = RelevanceNames.Default;
                                            if (item.Attributes["RelevanceName"] != null && !string.IsNullOrEmpty(item.Attributes["RelevanceName"].Value))
                                            {
                                                // An unrecognised name maps to Default, which the
                                                // compatibility check ignores.
                                                tRelevanceName = GetRelevanceName(item.Attributes["RelevanceName"].Value);
                                            }

                                            tFilesGroupEntity.IncompatibleVersions.Equal.Add(new RelevanceVersionEntity
                                            {
                                                Version = item.InnerText.Trim(),
                                                RelevanceName = tRelevanceName
                                            });
                                        }
                                    }
                                }
                                //小于等于
                                tElements = child.SelectNodes("LessOrEqual");
                                // Handled the same way as Equal entries, but stored in the
                                // LessOrEqual list.
                                if (tElements != null && tElements.Count > 0)
                                {
                                    foreach (System.Xml.XmlNode item in tElements)
                                    {
                                        if (!string.IsNullOrEmpty(item.InnerText) && item.InnerText.Trim().Length > 0)
                                        {
                                            //关联对象名称
                                            RelevanceNames tRelevanceName = RelevanceNames.Default;
                                            if (item.Attributes["RelevanceName"] != null && !string.IsNullOrEmpty(item.Attributes["RelevanceName"].Value))
                                            {
                                                tRelevanceName = GetRelevanceName(item.Attributes["RelevanceName"].Value);
                                            }

                                            tFilesGroupEntity.IncompatibleVersions.LessOrEqual.Add(new RelevanceVersionEntity
                                            {
                                                Version = item.InnerText.Trim(),
                                                RelevanceName = tRelevanceName
                                            });
                                        }
                                    }
                                }
                                //大于等于
                                tElements = child.SelectNodes("GreaterOrEqual");
                                // Handled the same way again, stored in the GreaterOrEqual list.
                                if (tElements != null && tElements.Count > 0)
                                {
                                    foreach (System.Xml.XmlNode item in tElements)
                                    {
                                        if (!string.IsNullOrEmpty(item.InnerText) && item.InnerText.Trim().Length > 0)
                                        {
                                            //关联对象名称
                                            RelevanceNames tRelevanceName = RelevanceNames.Default;
                                            if (item.Attributes["RelevanceName"] != null && !string.IsNullOrEmpty(item.Attributes["RelevanceName"].Value))
                                            {
                                                tRelevanceName = GetRelevanceName(item.Attributes["RelevanceName"].Value);
                                            }

                                            tFilesGroupEntity.IncompatibleVersions.GreaterOrEqual.Add(new RelevanceVersionEntity
                                            {
                                                Version = item.InnerText.Trim(),
                                                RelevanceName = tRelevanceName
                                            });
                                        }
                                    }
                                }
                            }
                        }//end for
                        //如果集合不为0
                        if (tFilesGroupEntity.Files.Count > 0)
                        {
                            // A group with only incompatibility rules and no valid File is
                            // discarded. Files and Files_1 elements each produce separate groups.
                            tEntity.FileGroups.Add(tFilesGroupEntity);
                        }
                    }
                }
            }
            catch { }
            return tEntity;
        }

        /// <summary>
        /// 判断相关对象名称
        /// </summary>
        /// <param name="rName">相关对象名称</param>
        /// <returns></returns>
        private static RelevanceNames GetRelevanceName(string rName)
        {
            // Any value other than the exact, case-sensitive "SystemOS" returns Default.
            RelevanceNames tRelevanceName = RelevanceNames.Default;
            switch (rName)
            {
                case "SystemOS":
                    tRelevanceName = RelevanceNames.SystemOS;
                    break;

                default:
                    break;
            }
            return tRelevanceName;
        }
    }


    /// <summary>
    /// 更新文件详细集合
    /// </summary>
    class UpdateFilesGroupEntity
    {
        /// <summary>
        /// 所属站点
        /// </summary>
        internal string Site { get; set; }

        /// <summary>
        /// 更新文件集合
        /// </summary>
        internal List<UpdateFileEntity> Files { get; set; }

        /// <summary>
        /// 更新文件的隐式不兼容端
        /// </summary>
        public IncompatibleVersionsEntity IncompatibleVersions { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        internal UpdateFilesGroupEntity()
        {
            // Both members start non-null so the parser can add files and rules without checks.
            this.Files = new List<UpdateFileEntity>();
            this.IncompatibleVersions = new IncompatibleVersionsEntity();
        }
    }

    /// <summary>
    /// 更新文件的详细实体对象
    /// </summary>
    class UpdateFileEntity
    {
        /// <summary>
        /// 名称
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// 安装类型
        /// </summary>
        internal ByStTypes StType { get; set; }

        /// <summary>
        /// 安装顺序
        /// </summary>
        internal Int32 SkNum { get; set; }

        /// <summary>
        /// 文件hash值
        /// </summary>
        internal string Hash { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        internal Int64 Size { get; set; }

        /// <summary>
        /// 文件网络路径
        /// </summary>
        internal string Url { get; set; }

        /// <summary>
        /// 是否隐藏
        /// </summary>
        internal bool IsHide { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public UpdateFileEntity() { }
    }
}
