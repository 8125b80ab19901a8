/*
 * Starts the updater: it enables visual styles, then runs MainFormNew with the command-line
 * arguments until that window closes.
 */
namespace DorleNex.Updater
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点，参数 -repair 进入修复模式
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The arguments are passed on unchanged, so a -repair flag reaches MainFormNew.
            Application.Run(new MainFormNew(args));
        }
    }
}
