namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 不兼容端的相关对象名称
    /// </summary>
    enum RelevanceNames
    {
        Default,
        SystemOS
    }
}
