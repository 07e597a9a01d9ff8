/*
 * Tests the task's automatic fermentation batch, its timings and automatic stirring on the core
 * that CoreTest starts with imitated devices. The constructor sets the delay of every water,
 * reflux and transport step to zero, so channels switch without a pause between steps. Each test
 * drives the batch by setting the imitated scale's weight, or by moving a due time, and then polls
 * relay channels and job flags with WaitFor. A step's due time is forced with NextTime =
 * DateTime.Now, or through reflection on mAlarmTime, so no test waits minutes for a step to end.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ferment4Core;
using Ferment4Core.Auto;
using Ferment4Data;
using Ferment4Data.Models;
using Xunit;

namespace Ferment4.Tests
{
    public class AutoTests : CoreTest
    {
        /// <summary>
        /// Shared batch of 100 kg water, 10 minutes of mixing and transport afterwards; the timing
        /// test stores it through GetData and expects WaterKg 100 back.
        /// </summary>
        private readonly MakeFermentAutoData mBatch = new MakeFermentAutoData() { WaterKg = 100, MixMinute = 10, AutoTransport = true };

        public AutoTests()
        {
            // SaveTank returns only after the task has read the edited tank, so every test starts
            // with the zero delays in effect.
            SaveTank(t =>
            {
                foreach (var step in t.WaterOptList.Concat(t.RefluxOptList).Concat(t.TransportOptList))
                {
                    step.Delay = 0;
                }
            });
        }

        /// <summary>
        /// The cast holds only after a MakeFerment batch has been started with StartAuto.
        /// </summary>
        private MakeFermentAuto Auto
        {
            get { return (MakeFermentAuto)Task.AutoJob.Auto; }
        }

        /// <summary>
        /// True when any channel mapped in the tank's SwitchDict reads as open on the relay board;
        /// each test that ends a batch expects it to be false.
        /// </summary>
        private bool AnyOpen()
        {
            return Tank.SwitchDict.Keys.Any(IsOpen);
        }

        [Fact]
        public void ABatchFillsMixesAndTransportsUntilTheBottomWeight()
        {
            // An empty string means the start was accepted; otherwise a message comes back, as the
            // refusal test shows.
            Assert.Equal("", Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch));
            WaitFor(() => IsOpen(FermentData.CODE_WATER));
            Assert.Equal(MakeFermentAutoStep.Water, Auto.Step);

            // The test expects a weight of 110 to end the fill and move on to mixing, with water
            // closed and reflux and stirrer on.
            Scale.Weight = 110;
            WaitFor(() => Auto.Step == MakeFermentAutoStep.Mix && Auto.IsStart);
            Assert.False(IsOpen(FermentData.CODE_WATER));
            Assert.True(IsOpen(FermentData.CODE_REFLUX));
            Assert.True(Task.IsStir);
            // Mixing lasts MixMinute = 10 minutes, so the due time lies about ten minutes ahead;
            // nine leaves a margin for the polling.
            Assert.True(Auto.NextTime > DateTime.Now.AddMinutes(9));

            Assert.True(Auto.CanSkip());
            // Skipping ends the mix at once, so the test need not wait ten minutes for transport.
            Auto.Skip();
            WaitFor(() => Auto.Step == MakeFermentAutoStep.Transport && Auto.IsStart);
            Assert.False(IsOpen(FermentData.CODE_REFLUX));
            Assert.True(IsOpen(FermentData.CODE_TRANSPORT));

            // The test expects a weight of 10 to count as having reached the tank's bottom weight,
            // which ends transport and the whole batch.
            Scale.Weight = 10;
            WaitFor(() => !Task.AutoJob.IsRunning);
            Assert.False(AnyOpen());
        }

        [Fact]
        public void ABatchOverTheVolumeEndsWithoutOpeningAnything()
        {
            // 1001 kg is more than the tank holds, so the batch is expected to set IsWeightOver
            // and finish before opening any channel.
            Task.AutoJob.StartAuto(AutoKind.MakeFerment, new MakeFermentAutoData() { WaterKg = 1001 });
            WaitFor(() => !Task.AutoJob.IsRunning);
            Assert.True(Auto.IsWeightOver);
            Assert.False(AnyOpen());
        }

        [Fact]
        public void PauseStopsTheStepResumeStartsItAgainAndStopEndsTheBatch()
        {
            Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch);
            WaitFor(() => IsOpen(FermentData.CODE_WATER));

            // Suspending closes the running step's channel and Recover opens it again; both return
            // an empty string on success.
            Assert.Equal("", Task.AutoJob.Suspend());
            Assert.True(Task.AutoJob.IsSuspend);
            WaitFor(() => !IsOpen(FermentData.CODE_WATER));

            Assert.Equal("", Task.AutoJob.Recover());
            WaitFor(() => IsOpen(FermentData.CODE_WATER));

            Assert.Equal("", Task.AutoJob.End());
            WaitFor(() => !Task.AutoJob.IsRunning);
            Assert.False(AnyOpen());
            // Once the batch has finished, a further End is refused with the not-running message.
            Assert.Equal("自动功能未运行", Task.AutoJob.End());
        }

        [Fact]
        public void TheAlarmSuspendsTheBatchWhenTheWeightStandsStill()
        {
            // The imitated scale keeps 50 until the test changes it, so the weight never moves
            // during the fill.
            Scale.Weight = 50;
            Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch);
            WaitFor(() => IsOpen(FermentData.CODE_WATER));
            Assert.False(Auto.IsAlarmError);

            // The weight has not moved since the alarm started, long ago.
            typeof(IAuto).GetField("mAlarmTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Auto, DateTime.Now.AddSeconds(-AutoJob.ALARM_SECONDS - 1));
            // With the alarm start pushed ALARM_SECONDS + 1 seconds into the past, the next check
            // sees the weight standing still too long, sets IsAlarmError and suspends the batch,
            // which closes water.
            WaitFor(() => Task.AutoJob.IsSuspend);
            Assert.True(Auto.IsAlarmError);
            WaitFor(() => !IsOpen(FermentData.CODE_WATER));
        }

        [Fact]
        public void ManualOperationsAndBatchesRefuseEachOther()
        {
            // A running manual operation blocks a batch, and a running batch blocks both another
            // batch and a manual start, each with its own message.
            Assert.Equal("", Task.ManualStart("加水"));
            Assert.Equal("手动操作运行中", Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch));
            Task.ManualStop();

            Assert.Equal("", Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch));
            Assert.Equal("自动功能运行中", Task.AutoJob.StartAuto(AutoKind.MakeFerment, mBatch));
            Assert.Equal("自动功能运行中", Task.ManualStart("回流"));
        }

        [Fact]
        public void ATimingStartsABatchAtItsMinuteUnlessTimingsAreSuspended()
        {
            // Keep clear of a minute's end, so the timing's minute is still the current one.
            while (DateTime.Now.Second > 55)
            {
                // Waiting while the second is above 55 keeps the minute computed below current
                // when the timing job checks it.
                Thread.Sleep(200);
            }
            // Minutes since midnight, the unit of StartTime: at 14:30 this gives 14 * 60 + 30 =
            // 870.
            var now = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
            // Suspending first means the timing added for the current minute must not fire; the
            // half-second sleep then checks that nothing started.
            Task.TimingJob.Suspend();
            TimingData.ToAdd(new TimingModel() { FermentId = Tank.Id, StartTime = now, AutoType = TimingData.TYPE_MAKE_FERMENT, Auto = mBatch.GetData() });
            Task.TimingJob.Update();
            Thread.Sleep(500);
            Assert.False(Task.AutoJob.IsRunning);

            // After Recover the same timing is still due in this minute and starts the stored
            // batch.
            Task.TimingJob.Recover();
            WaitFor(() => Task.AutoJob.IsRunning);
            Assert.Equal(100, ((MakeFermentAuto)Task.AutoJob.Auto).Data.WaterKg);
        }

        [Fact]
        public void TheNextTimingIsTheNextOneTodayElseTheFirstOneTomorrow()
        {
            Task.TimingJob.Suspend();
            // A new database holds no timings, so there is no next one.
            Assert.Null(Task.TimingJob.GetNext());
            var now = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
            // With only a timing at the current minute, the test expects it back as the next one.
            var today = TimingData.ToAdd(new TimingModel() { FermentId = Tank.Id, StartTime = now });
            Task.TimingJob.Update();
            Assert.Equal(today, Task.TimingJob.GetNext().Id);

            // 1439 is 23:59, the day's last minute; when now already equals it there is no later
            // minute today to test.
            if (now < 1439)
            {
                var later = TimingData.ToAdd(new TimingModel() { FermentId = Tank.Id, StartTime = 1439 });
                Task.TimingJob.Update();
                // A timing later today is expected to win over the one at the current minute,
                // which only counts as tomorrow's first.
                Assert.Equal(later, Task.TimingJob.GetNext().Id);
            }
        }

        [Fact]
        public void AutomaticStirringSwitchesBetweenRunAndPauseUntilStopped()
        {
            // Two minutes of stirring, then a three-minute gap; setting NextTime to now forces the
            // next switch at once.
            Task.StirJob.StartAuto(2, 3);
            Assert.True(Task.StirJob.IsAuto);
            Assert.True(Task.IsStir);

            Task.StirJob.NextTime = DateTime.Now;
            WaitFor(() => Task.StirJob.IsGap);
            Assert.False(Task.IsStir);
            // Entering the gap sets the due time three minutes ahead, so more than 2.9 minutes
            // remain.
            Assert.True(Task.StirJob.NextTime > DateTime.Now.AddMinutes(2.9));

            Task.StirJob.NextTime = DateTime.Now;
            WaitFor(() => !Task.StirJob.IsGap);
            Assert.True(Task.IsStir);

            Task.StirJob.StopAuto();
            Assert.False(Task.StirJob.IsAuto);
            Assert.False(Task.IsStir);

            // Without a gap the stirrer keeps running.
            Task.StirJob.StartAuto(2, 0);
            Task.StirJob.NextTime = DateTime.Now;
            WaitFor(() => Task.StirJob.NextTime > DateTime.Now.AddMinutes(1.9));
            Assert.False(Task.StirJob.IsGap);
            Assert.True(Task.IsStir);
        }
    }
}
