namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 文件安装类型（File 节点的 StType 数值）
    /// </summary>
    enum ByStTypes
    {
        /// <summary>
        /// 普通文件
        /// </summary>
        Default = 0,

        /// <summary>
        /// 压缩文件
        /// </summary>
        Ziped = 1,

        /// <summary>
        /// 加密压缩文件
        /// </summary>
        ZipAndEncrypted = 2
    }
}
