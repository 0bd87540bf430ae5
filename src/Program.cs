/*
 * Entry point that keeps one copy running: a second copy only messages the first and exits. The
 * first shows the splash and lets the Function constructor check for updates. It runs MainForm
 * only if that check neither started the program nor showed an error.
 */
using System;
using System.Windows.Forms;

namespace _pelroNix
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            //端口已被占用: 已有实例在运行, 通知它重新显示下载窗口
            if (!Function.InitSocket())
            {
                if (Function.InitSocketCilent())
                {
                    Function.CilentSendMsg("Operate_1");
                }
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Function.StartSplash();
            //检查更新和初始化数据
            new Function();
            //已启动程序或已显示错误页
            if (Function.IfExited)
            {
                return;
            }
            Function.CloseSplash();
            Application.Run(new MainForm());
        }
    }
}
