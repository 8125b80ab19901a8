/*
 * Ways to close a conflicting process: Default, automatic kill, or waiting for the user to exit.
 */
namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 冲突进程的关闭方式
    /// </summary>
    enum ProcessExitType
    {
        Default,
        AutoKill,
        WaitUserExit
    }
}
