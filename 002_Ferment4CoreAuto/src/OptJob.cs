/*
 * Queues the relay steps of a tank's water, reflux or transport operation and plays them out
 * without blocking. Each step switches one channel and sets, by its Delay, the earliest time for
 * the next step. RunOpt queues the start steps. StopOpt drops any start steps not yet done and
 * queues the stop steps. Run is called from both and from each task-loop pass, and it executes
 * every step that is due. All of this runs under the tank's lock.
 */
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ferment4Core
{
    /// <summary>
    /// 加水、回流、输送的开关步骤：按列表顺序开关继电器，每步后等待其延迟秒数
    /// </summary>
    public class OptJob
    {
        private readonly FermentTask mTask;

        // 等待执行的步骤
        private readonly List<FermentModel.Opt> mSteps = new List<FermentModel.Opt>();

        // 下一步可以执行的时间
        private DateTime mNextTime = DateTime.MinValue;

        public OptJob(FermentTask task)
        {
            mTask = task;
        }

        /* 没有步骤在执行时才可以操作 */
        public bool CanOpt(string name)
        {
            lock (mTask.Lock)
            {
                return mSteps.Count == 0 && DateTime.Now >= mNextTime;
            }
        }

        /* 执行开启步骤 */
        public void RunOpt(string name)
        {
            lock (mTask.Lock)
            {
                mSteps.AddRange(getList(name).Where(t => t.Option == FermentData.OPTION_START));
                Run();
            }
        }

        /* 放弃未执行的开启步骤，执行关闭步骤 */
        public void StopOpt(string name)
        {
            lock (mTask.Lock)
            {
                mSteps.RemoveAll(t => t.Option == FermentData.OPTION_START);
                mSteps.AddRange(getList(name).Where(t => t.Option == FermentData.OPTION_STOP));
                Run();
            }
        }

        /* 执行到期的步骤，不阻塞调用者 */
        internal void Run()
        {
            lock (mTask.Lock)
            {
                // Example: delays 0, 5 and 2 switch the first and second steps in the same call
                // and the third 5 s later; CanOpt then refuses for 2 s more.
                while (mSteps.Count > 0 && DateTime.Now >= mNextTime)
                {
                    var step = mSteps[0];
                    mSteps.RemoveAt(0);
                    mNextTime = DateTime.Now.AddSeconds(step.Delay);
                    mTask.SetSwitch(step.Code, step.Option == FermentData.OPTION_START);
                }
            }
        }

        private List<FermentModel.Opt> getList(string name)
        {
            switch (name)
            {
                case "加水":
                    return mTask.Data.WaterOptList;
                case "回流":
                    return mTask.Data.RefluxOptList;
                case "输送":
                    return mTask.Data.TransportOptList;
                default:
                    // An unknown name yields no steps, so nothing is switched.
                    return new List<FermentModel.Opt>();
            }
        }
    }
}
