namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 已下载并校验的本地临时更新文件
    /// </summary>
    class UpdateLocalFileEntity
    {
        /// <summary>
        /// 所属站点
        /// </summary>
        internal string Site { get; set; }

        /// <summary>
        /// 本地临时文件路径
        /// </summary>
        internal string LocalTempPath { get; set; }

        /// <summary>
        /// 更新文件详细
        /// </summary>
        internal UpdateFileEntity UpdateEntity { get; set; }
    }
}
