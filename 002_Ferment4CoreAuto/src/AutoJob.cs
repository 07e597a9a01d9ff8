/*
 * Runs one tank's automatic function. StartAuto creates a MakeFermentAuto under the task lock, but
 * only when no automatic function and no manual operation is running. The task loop then calls
 * Run, which lets the controller work, checks the water-step alarm and acts on the controller's
 * requests to suspend or end. Suspend stops the current step, and Run skips all work until
 * Recover. End asks the controller to finish, and IsRunning only falls once Run sees IsEnd. Each
 * public call returns an empty string on success, otherwise a reason text.
 */
using Ferment4Core.Auto;

namespace Ferment4Core
{
    /// <summary>
    /// 自动功能：由任务循环执行自动控制器直到结束
    /// </summary>
    public class AutoJob
    {
        // 加水时超过该秒数重量变化不到该公斤数则报警暂停
        public const int ALARM_SECONDS = 120;
        public const double ALARM_WEIGHT = 2;

        private readonly FermentTask mTask;

        public AutoJob(FermentTask task)
        {
            mTask = task;
        }

        public bool IsRunning { get; private set; }

        public AutoKind Kind { get; private set; }

        public IAuto Auto { get; private set; }

        public bool IsSuspend { get; private set; }

        /* 启动自动功能，不能启动时返回原因 */
        public string StartAuto(AutoKind kind, MakeFermentAutoData data)
        {
            lock (mTask.Lock)
            {
                if (IsRunning)
                {
                    return "自动功能运行中";
                }
                if (mTask.IsManualRunning)
                {
                    return "手动操作运行中";
                }
                if (kind != AutoKind.MakeFerment)
                {
                    return "无此功能";
                }
                // The controller gets the recipe passed in (TimingJob passes one from a timing),
                // the tank's current configuration as From, and the task itself.
                Auto = new MakeFermentAuto() { Data = data, From = mTask.Data, Task = mTask };
                Kind = kind;
                IsSuspend = false;
                IsRunning = true;
                return string.Empty;
            }
        }

        /* 暂停：停止当前步骤 */
        public string Suspend()
        {
            lock (mTask.Lock)
            {
                if (!IsRunning)
                {
                    return "自动功能未运行";
                }
                if (!IsSuspend)
                {
                    Auto.Stop();
                    IsSuspend = true;
                }
                return string.Empty;
            }
        }

        /* 恢复：当前步骤重新开始 */
        public string Recover()
        {
            lock (mTask.Lock)
            {
                if (!IsRunning)
                {
                    return "自动功能未运行";
                }
                // Only the flag is cleared, even when not suspended; the next Run pass calls
                // Auto.Work again.
                IsSuspend = false;
                return string.Empty;
            }
        }

        /* 结束 */
        public string End()
        {
            lock (mTask.Lock)
            {
                if (!IsRunning)
                {
                    return "自动功能未运行";
                }
                // IsRunning stays true here until Run sees Auto.IsEnd, so StartAuto keeps refusing
                // until then. Clearing IsSuspend matters when End comes during a suspension,
                // because Run returns early while suspended and would never reach that check.
                Auto.End();
                IsSuspend = false;
                return string.Empty;
            }
        }

        internal void Run()
        {
            // Called from FermentTask.Run, which already holds mTask.Lock.
            if (!IsRunning || IsSuspend)
            {
                return;
            }
            Auto.Work();
            // The weight alarm only applies once the water step of the MakeFerment function has
            // started.
            if (Auto is MakeFermentAuto ferment && ferment.Step == MakeFermentAutoStep.Water && ferment.IsStart)
            {
                Auto.IsAlarm(ALARM_SECONDS, ALARM_WEIGHT);
            }
            if (Auto.ToSuspend)
            {
                Auto.ToSuspend = false;
                // Suspend locks mTask.Lock again; this works because Run already holds it on the
                // same thread and lock is reentrant.
                Suspend();
            }
            if (Auto.IsEnd)
            {
                IsRunning = false;
            }
        }
    }
}
