/*
 * Runs every tank's FermentTask on one background thread. Each pass rereads the tanks from
 * FermentData, calls Run on each task, then sleeps 200 ms. update builds a new dictionary and
 * swaps it into Tasks. It keeps the existing task, with its jobs and their state, for each id
 * still present and passes it the new configuration. Exceptions from reading or from one task are
 * swallowed, so the loop and the other tanks go on.
 */
using Ferment4Data;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ferment4Core
{
    /// <summary>
    /// 任务管理：每个发酵罐一个任务，后台循环执行
    /// </summary>
    public static class TaskManager
    {
        // 后台循环间隔
        private const int SLEEP_TIME = 200;

        private static Thread mThread;
        private static bool mIsRun;

        /// <summary>
        /// 发酵罐Id对应的任务
        /// </summary>
        public static Dictionary<int, FermentTask> Tasks { get; private set; } = new Dictionary<int, FermentTask>();

        public static void Start()
        {
            // Start begins from an empty dictionary, so tasks from an earlier run are not carried
            // over.
            Tasks = new Dictionary<int, FermentTask>();
            update();
            mIsRun = true;
            mThread = new Thread(task) { IsBackground = true };
            mThread.Start();
        }

        public static void Stop()
        {
            mIsRun = false;
        }

        public static bool IsRun()
        {
            return mThread != null && mThread.IsAlive;
        }

        /* 重新读取发酵罐：配置交给已有任务，新罐建立任务，删除的罐去掉任务 */
        private static void update()
        {
            var tasks = new Dictionary<int, FermentTask>();
            foreach (var data in FermentData.GetList())
            {
                if (Tasks.TryGetValue(data.Id, out var one))
                {
                    one.Update(data);
                }
                else
                {
                    // A new task's TimingJob reads its timings once in its constructor.
                    one = new FermentTask(data);
                }
                tasks[data.Id] = one;
            }
            // Tasks is swapped whole rather than edited, so code still enumerating the old
            // dictionary sees it unchanged; removed tanks simply drop out.
            Tasks = tasks;
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    update();
                }
                catch (Exception)
                {
                }
                // A throwing task is skipped for this pass only and runs again on the next.
                foreach (var one in Tasks.Values)
                {
                    try
                    {
                        one.Run();
                    }
                    catch (Exception)
                    {
                    }
                }
                Thread.Sleep(SLEEP_TIME);
            }
        }
    }
}
