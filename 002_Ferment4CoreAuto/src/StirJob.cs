/*
 * Switches a tank's stirring on and off in a cycle. StartAuto turns stirring on for Minute
 * minutes. Run, called on each task-loop pass, then alternates a Gap-minute pause and another
 * stirring period each time NextTime passes. A Gap of 0 means stirring starts again without a
 * pause.
 */
using System;

namespace Ferment4Core
{
    /// <summary>
    /// 自动搅拌：搅拌Minute分钟，间隔Gap分钟，循环进行
    /// </summary>
    public class StirJob
    {
        private readonly FermentTask mTask;

        public StirJob(FermentTask task)
        {
            mTask = task;
        }

        public bool IsAuto { get; private set; }

        /// <summary>
        /// 间隔中
        /// </summary>
        public bool IsGap { get; private set; }

        public int Minute { get; private set; }

        public int Gap { get; private set; }

        /// <summary>
        /// 本次搅拌或间隔的结束时间
        /// </summary>
        public DateTime NextTime { get; set; }

        public void StartAuto(int minute, int gap)
        {
            lock (mTask.Lock)
            {
                Minute = minute;
                Gap = gap;
                IsAuto = true;
                IsGap = false;
                mTask.StartStir();
                NextTime = DateTime.Now.AddMinutes(minute);
            }
        }

        public void StopAuto()
        {
            lock (mTask.Lock)
            {
                IsAuto = false;
                IsGap = false;
                mTask.StopStir();
            }
        }

        internal void Run()
        {
            // Runs under the task lock taken by FermentTask.Run.
            if (!IsAuto || DateTime.Now < NextTime)
            {
                return;
            }
            // Example: with Minute 10 and Gap 5, it stirs 10 minutes, pauses 5 and stirs 10 again.
            // With Gap 0, each 10-minute period is followed directly by the next.
            if (IsGap || Gap == 0)
            {
                IsGap = false;
                mTask.StartStir();
                NextTime = DateTime.Now.AddMinutes(Minute);
            }
            else
            {
                IsGap = true;
                mTask.StopStir();
                NextTime = DateTime.Now.AddMinutes(Gap);
            }
        }
    }
}
