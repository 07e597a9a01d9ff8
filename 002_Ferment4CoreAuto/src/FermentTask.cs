/*
 * Holds everything for one tank: its configuration, a lock shared by the UI thread and the task
 * loop, and four jobs (switch steps, automatic function, timing, automatic stirring). TaskManager
 * calls Run on each loop pass. Under the lock, Run stops a transport at the bottom weight, then
 * runs OptJob, TimingJob, AutoJob and StirJob in that order, and ends with the automatic heating.
 * Manual operations and the automatic function exclude each other: ManualStart refuses while the
 * automatic function runs, and AutoJob.StartAuto refuses while a manual operation runs. Relay
 * channels are switched on the relay board found by CtrlId.
 */
using Ferment4Data;
using Ferment4Data.Models;

namespace Ferment4Core
{
    /// <summary>
    /// 一个发酵罐的任务：手动操作、自动功能、定时、自动搅拌、加热和自动温控
    /// </summary>
    public class FermentTask
    {
        /// <summary>
        /// Data is set before the jobs are built, because the TimingJob constructor reads timings
        /// by Data.Id.
        /// </summary>
        public FermentTask(FermentModel data)
        {
            Data = data;
            OptJob = new OptJob(this);
            AutoJob = new AutoJob(this);
            TimingJob = new TimingJob(this);
            StirJob = new StirJob(this);
        }

        /// <summary>
        /// 发酵罐配置，由TaskManager定时重新读取
        /// </summary>
        public FermentModel Data { get; private set; }

        /// <summary>
        /// 界面线程与后台循环共用的锁
        /// </summary>
        internal object Lock { get; } = new object();

        public OptJob OptJob { get; private set; }

        public AutoJob AutoJob { get; private set; }

        public TimingJob TimingJob { get; private set; }

        public StirJob StirJob { get; private set; }

        /// <summary>
        /// 手动操作运行中
        /// </summary>
        public bool IsManualRunning { get; private set; }

        /// <summary>
        /// 手动操作名称：加水、回流、输送
        /// </summary>
        public string OptName { get; private set; }

        /// <summary>
        /// If CtrlId has no relay board, GetZs gives null and reading this throws
        /// NullReferenceException; TaskManager's loop catches exceptions from Run.
        /// </summary>
        public bool IsStir
        {
            get { return getSwitch(FermentData.CODE_STIR); }
        }

        public bool IsHot
        {
            get { return getSwitch(FermentData.CODE_HOT); }
        }

        internal void Update(FermentModel data)
        {
            lock (Lock)
            {
                // Replaced under the lock, so a Run pass works with one configuration from start
                // to end.
                Data = data;
            }
        }

        /* 后台循环调用 */
        internal void Run()
        {
            lock (Lock)
            {
                // Example: with Bottom 50, a running transport stops by itself as soon as the
                // scale reads 50 or less.
                if (IsManualRunning && OptName == "输送" && DeviceManager.GetWw(Data.ScaleId).Weight <= Data.Bottom)
                {
                    ManualStop(); //输送到达底量
                }
                OptJob.Run();
                // TimingJob runs before AutoJob, so an automatic function started by a timing does
                // its first work in the same pass.
                TimingJob.Run();
                AutoJob.Run();
                StirJob.Run();
                autoHot();
            }
        }

        /* 手动开始，不能开始时返回原因 */
        public string ManualStart(string name)
        {
            lock (Lock)
            {
                if (AutoJob.IsRunning)
                {
                    return "自动功能运行中";
                }
                if (IsManualRunning)
                {
                    return "其他操作运行中";
                }
                // CanOpt ignores the name: it refuses while steps of an earlier operation, for
                // example its stop steps, are still queued or their delay has not passed.
                if (!OptJob.CanOpt(name))
                {
                    return "操作执行中，请稍候";
                }
                // Only the start steps that are already due switch now; the rest follow from
                // OptJob.Run on later passes.
                OptJob.RunOpt(name);
                IsManualRunning = true;
                OptName = name;
                return string.Empty;
            }
        }

        /* 手动停止 */
        public string ManualStop()
        {
            lock (Lock)
            {
                if (IsManualRunning)
                {
                    // Pending start steps are dropped and the stop steps are queued. OptName keeps
                    // the last name after the stop.
                    OptJob.StopOpt(OptName);
                    IsManualRunning = false;
                }
                return string.Empty;
            }
        }

        public void StartStir()
        {
            SetSwitch(FermentData.CODE_STIR, true);
        }

        public void StopStir()
        {
            SetSwitch(FermentData.CODE_STIR, false);
        }

        public void StartHot()
        {
            SetSwitch(FermentData.CODE_HOT, true);
        }

        public void StopHot()
        {
            SetSwitch(FermentData.CODE_HOT, false);
        }

        /* 打开或关闭继电器通道 */
        internal void SetSwitch(string code, bool open)
        {
            lock (Lock)
            {
                var zs = DeviceManager.GetZs(Data.CtrlId);
                if (open)
                {
                    zs.OpenNum(Data.SwitchDict[code]);
                }
                else
                {
                    zs.CloseNum(Data.SwitchDict[code]);
                }
            }
        }

        private bool getSwitch(string code)
        {
            return DeviceManager.GetZs(Data.CtrlId).GetNumStatus(Data.SwitchDict[code]);
        }

        /* 自动加热：低于下限加热，高于上限停止；不到加热底重时不加热 */
        private void autoHot()
        {
            if (Data.AutoHot != 1)
            {
                return;
            }
            var ww = DeviceManager.GetWw(Data.ScaleId);
            // Below HotLevel, or with a faulty scale, heating is switched off and kept off,
            // whatever the temperature.
            if (ww.IsFault || ww.Weight < Data.HotLevel)
            {
                if (IsHot)
                {
                    StopHot();
                }
                return;
            }
            var collector = DeviceManager.GetCollector(Data.CollectorId);
            // With no collector, no fault entry yet for the address, or a fault, heating is left
            // as it is.
            if (collector == null || !collector.Fault.TryGetValue(Data.PhAddr, out var fault) || fault)
            {
                return;
            }
            // Index 1 of the address's values is taken as the temperature. Example: HotLow 30 and
            // HotHigh 35 start heating at 29 and stop it at 36; from 30 to 35 the current state is
            // kept.
            var temp = collector.Value[Data.PhAddr][1];
            if (temp < Data.HotLow && !IsHot)
            {
                StartHot();
            }
            else if (temp > Data.HotHigh && IsHot)
            {
                StopHot();
            }
        }
    }
}
