/*
 * Starts the timed automatic functions of one tank once a day. The tank's timings are read from
 * TimingData. Run, called on each task-loop pass, fires each timing whose StartTime, in minutes
 * since midnight, equals the current minute. mDone records the date each timing last fired, so the
 * many passes within that minute start it only once. Suspend makes Run skip all timings until
 * Recover.
 */
using Ferment4Core.Auto;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ferment4Core
{
    /// <summary>
    /// 定时：每天到点启动定时的自动功能
    /// </summary>
    public class TimingJob
    {
        private readonly FermentTask mTask;

        private List<TimingModel> mList = new List<TimingModel>();

        // 定时Id对应最后执行的日期
        private readonly Dictionary<int, DateTime> mDone = new Dictionary<int, DateTime>();

        public TimingJob(FermentTask task)
        {
            mTask = task;
            Update();
        }

        public bool IsSuspend { get; private set; }

        /* 重新读取定时 */
        public void Update()
        {
            mList = TimingData.GetList(mTask.Data.Id);
        }

        public void Suspend()
        {
            IsSuspend = true;
        }

        public void Recover()
        {
            IsSuspend = false;
        }

        /* 下一个定时：今天当前分钟之后的，否则明天的第一个 */
        public TimingModel GetNext()
        {
            var list = mList;
            var minute = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
            // Example: at 08:30 (minute 510) with timings at 360 and 600 the next is 600; at 11:00
            // (660) none is later, so 360 is returned. It gives null when there are none. It picks
            // by list order, so it is the earliest only if the list is sorted by StartTime.
            return list.FirstOrDefault(t => t.StartTime > minute) ?? list.FirstOrDefault();
        }

        internal void Run()
        {
            if (IsSuspend)
            {
                return;
            }
            // Taken once, so the hour, minute and date all come from the same instant.
            var now = DateTime.Now;
            foreach (var one in mList.Where(t => t.StartTime == now.Hour * 60 + now.Minute))
            {
                if (mDone.TryGetValue(one.Id, out var day) && day == now.Date)
                {
                    continue;
                }
                // Marked before StartAuto, so a start that is refused, for example while a manual
                // operation runs, is not tried again that day.
                mDone[one.Id] = now.Date;
                if (one.AutoType == TimingData.TYPE_MAKE_FERMENT)
                {
                    mTask.AutoJob.StartAuto(AutoKind.MakeFerment, MakeFermentAutoData.GetObject(one.Auto));
                }
            }
        }
    }
}
