/*
 * Starts the core, which sets up the database and the device, tank and registration threads, and
 * then shows the main window.
 */
using Ferment4Core;
using System.Windows;

namespace Ferment4
{
    /// <summary>
    /// 程序入口：启动核心后显示主界面
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CoreManager.Start();
            new MainWindow().Show();
        }
    }
}
