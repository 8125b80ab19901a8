namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 更新包所需的进程退出实体对象
    /// </summary>
    class ProcessExitEntity
    {
        /// <summary>
        /// 进程名称
        /// </summary>
        internal string ProcessName { get; set; }

        /// <summary>
        /// 进程关闭方式
        /// </summary>
        internal ProcessExitType ExitType { get; set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ProcessExitEntity() { }
    }
}
