/*
 * Runs a make-ferment sequence as a state machine that repeated Work calls advance. It checks that
 * the configured water fits, adds water up to a target weight, then stirs and recirculates for a
 * set time. It can then transport the liquid out until the scale reads the container bottom
 * weight, and finally sets IsEnd. Within each step IsStart separates the first call, which waits
 * until Task.OptJob allows the operation and starts it, from later calls that poll for completion.
 * Stop halts the operation matching the current Step, so it runs before Step is changed.
 */
using System;

namespace Ferment4Core.Auto
{
    /// <summary>
    /// 冲泡发酵液
    /// </summary>
    public class MakeFermentAuto : IAuto
    {
        public MakeFermentAutoData Data { get; set; }

        public bool IsWeightOver { get; set; }

        public MakeFermentAutoStep Step { get; set; }

        //步骤开始时间
        public string StartTime { get; set; }

        //步骤结束时间
        public string StopTime { get; set; }

        //是否可以跳过
        private bool mToSkip;

        //计算自动配置
        public void Calc()
        {
            // Example: WaterKg 120 with Volume 100 sets IsWeightOver, while exactly 100 does not.
            IsWeightOver = false;
            if (Data.WaterKg > From.Volume)
            {
                IsWeightOver = true;
            }
        }

        /// <summary>
        /// Jumps to Stop so the next Work call sets IsEnd.
        /// </summary>
        public override void End()
        {
            Stop();
            Task.StopStir();
            Step = MakeFermentAutoStep.Stop;
            IsStart = false;
        }

        /// <summary>
        /// Only Water, Mix and Transport map to an operation; in Start or Stop only the flags are
        /// reset. Clearing mToSkip keeps a skip request from carrying into a later run of Mix.
        /// </summary>
        public override void Stop()
        {
            if (Step == MakeFermentAutoStep.Water)
            {
                Task.OptJob.StopOpt("加水");
            }
            else if (Step == MakeFermentAutoStep.Mix)
            {
                Task.OptJob.StopOpt("回流");
            }
            else if (Step == MakeFermentAutoStep.Transport)
            {
                Task.OptJob.StopOpt("输送");
            }
            IsStart = false;
            mToSkip = false;
        }

        public override void Work()
        {
            if (Step == MakeFermentAutoStep.Start)
            {
                Calc(); //计算
                StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); //保存开始时间
                if (IsWeightOver)
                {
                    Step = MakeFermentAutoStep.Stop; //溢出表示配置错误，不进行任何操作，直接结束
                }
                else
                {
                    Step = MakeFermentAutoStep.Water; //加水
                }
            }
            else if (Step == MakeFermentAutoStep.Water)
            {
                if (!IsStart)
                {
                    // Example: Bottom 20 and WaterKg 80 give a target of 100.
                    NextWeight = Data.WaterKg + From.Bottom; //最终重量
                    // IsStart stays false here, so the next Work call retries.
                    if (!Task.OptJob.CanOpt("加水"))
                    {
                        return; //执行障碍
                    }
                    IsStart = true;
                    Task.OptJob.RunOpt("加水"); //执行
                    StartAlarm(); //报警
                }
                else
                {
                    // Uses >=, so reaching the target exactly also ends watering.
                    if (DeviceManager.GetWw(From.ScaleId).Weight >= NextWeight)
                    {
                        Stop(); //加水结束
                        Step = MakeFermentAutoStep.Mix; //混合回流
                    }
                }
            }
            else if (Step == MakeFermentAutoStep.Mix)
            {
                if (!IsStart)
                {
                    if (!Task.OptJob.CanOpt("回流"))
                    {
                        return; //执行障碍
                    }
                    IsStart = true;
                    Task.StartStir(); //搅拌
                    Task.OptJob.RunOpt("回流"); //回流
                    // The deadline is fixed only once recirculation has actually started, so time
                    // spent waiting on CanOpt does not shorten the mix.
                    NextTime = DateTime.Now.AddMinutes(Data.MixMinute); //设置混合时间
                }
                else
                {
                    // A Skip request ends mixing early with the same follow-up as a timeout.
                    if (DateTime.Now >= NextTime || mToSkip)
                    {
                        Stop(); //回流结束
                        if (Data.AutoTransport)
                        {
                            Step = MakeFermentAutoStep.Transport; //出液
                        }
                        else
                        {
                            // With AutoTransport the stirrer is left running into the Transport
                            // step.
                            Task.StopStir(); //结束搅拌
                            Step = MakeFermentAutoStep.Stop; //结束
                        }
                    }
                }
            }
            else if (Step == MakeFermentAutoStep.Transport)
            {
                if (!IsStart)
                {
                    // Example: Bottom 20 ends transport once the reading drops to 20 or below.
                    NextWeight = From.Bottom; //容器最终重量
                    if (!Task.OptJob.CanOpt("输送"))
                    {
                        return; //执行障碍
                    }
                    IsStart = true;
                    Task.StartStir(); //搅拌
                    Task.OptJob.RunOpt("输送"); //输送
                }
                else
                {
                    if (DeviceManager.GetWw(From.ScaleId).Weight <= NextWeight)
                    {
                        Stop(); //输送结束
                        Task.StopStir(); //结束搅拌
                        Step = MakeFermentAutoStep.Stop; //结束
                    }
                }
            }
            else if (Step == MakeFermentAutoStep.Stop)
            {
                // Step stays Stop, so every later Work call lands here again.
                IsEnd = true; //结束
            }
        }

        public override bool CanSkip()
        {
            bool can = false;
            // Only a running Mix step can be skipped; the other steps end on weight, not on time.
            if (IsStart && Step == MakeFermentAutoStep.Mix)
            {
                can = true;
            }
            return can;
        }

        public override void Skip()
        {
            if (CanSkip())
            {
                // Only sets a flag; the Mix branch of the next Work call acts on it.
                mToSkip = true;
            }
        }
    }

    /// <summary>
    /// Listed in the order Work moves through the steps; Start jumps straight to Stop on overflow,
    /// and Mix skips Transport unless AutoTransport is set.
    /// </summary>
    public enum MakeFermentAutoStep
    {
        Start,
        Water,
        Mix,
        Transport,
        Stop
    }
}
