/*
 * Starts and stops the core in one place. The database is set up first, then the device, tank-task
 * and registration threads. Stop only signals those threads, and IsRun stays true until all three
 * have exited.
 */
using Ferment4Data;

namespace Ferment4Core
{
    /// <summary>
    /// 核心启动与停止
    /// </summary>
    public static class CoreManager
    {
        /* 初始化数据库，启动设备、任务与注册查询 */
        public static void Start()
        {
            // The database must come first, because DeviceManager.Start reads ComData and
            // FermentData.
            DataManager.InitDatabase();
            DeviceManager.Start();
            TaskManager.Start();
            NetManager.Start();
        }

        /* 结束后台循环 */
        public static void Stop()
        {
            TaskManager.Stop();
            DeviceManager.Stop();
            NetManager.Stop();
        }

        /* 后台循环结束前为true */
        public static bool IsRun()
        {
            return DeviceManager.IsRun() || TaskManager.IsRun() || NetManager.IsRun();
        }
    }
}
