/*
 * Tests the task's manual operations, stirrer and heater, automatic heating, and the device
 * manager's rebuilding of ports and collectors, on the core that CoreTest starts. Step delays are
 * changed through SaveTank before an operation starts, so a delayed step keeps a channel in its
 * state long enough for the test to observe it. Channel states are read from the imitated relay
 * board through IsOpen, and the scale weight is set directly.
 */
using System.Collections.Generic;
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using Ferment4Device;
using Xunit;

namespace Ferment4.Tests
{
    public class CoreTests : CoreTest
    {
        [Fact]
        public void ManualWaterOpensTheWaterChannelAndStopClosesItAfterTheStepDelay()
        {
            // A delay of 0.5 on the first water step keeps the water channel open for a while
            // after ManualStop returns.
            SaveTank(t => t.WaterOptList[0].Delay = 0.5);

            Assert.Equal("", Task.ManualStart("加水"));
            Assert.True(Task.IsManualRunning);
            Assert.True(IsOpen(FermentData.CODE_WATER));
            // While an operation runs, CanOpt refuses any operation, including the running one.
            Assert.False(Task.OptJob.CanOpt("加水"));

            Assert.Equal("", Task.ManualStop());
            Assert.True(IsOpen(FermentData.CODE_WATER));
            WaitFor(() => !IsOpen(FermentData.CODE_WATER));
            Assert.False(Task.IsManualRunning);
        }

        [Fact]
        public void ManualStartIsRefusedWhileAnotherOperationRunsOrStepsAreWaiting()
        {
            // The delay of 0.5 on reflux step 1 holds back the pump after reflux opens; a zero
            // delay on step 5 lets the stop sequence finish quickly.
            SaveTank(t => { t.RefluxOptList[1].Delay = 0.5; t.RefluxOptList[5].Delay = 0; });

            Assert.Equal("", Task.ManualStart("回流"));
            Assert.Equal("其他操作运行中", Task.ManualStart("加水"));
            Assert.True(IsOpen(FermentData.CODE_REFLUX));
            Assert.False(IsOpen(FermentData.CODE_PUMP));

            Task.ManualStop();
            // After the stop the remaining steps are still running, with the outlet open, so a new
            // start gets the please-wait message until CanOpt allows it.
            Assert.Equal("操作执行中，请稍候", Task.ManualStart("加水"));
            Assert.True(IsOpen(FermentData.CODE_OUT));
            WaitFor(() => Task.OptJob.CanOpt("加水"));
            Assert.False(IsOpen(FermentData.CODE_OUT));
            Assert.False(IsOpen(FermentData.CODE_REFLUX));
            Assert.False(IsOpen(FermentData.CODE_PUMP));
            Assert.Equal("", Task.ManualStart("加水"));
        }

        [Fact]
        public void AManualTransportEndsByItselfAtTheBottomWeight()
        {
            // 400 is above the bottom weight, so transport can run; the delays make the pump open
            // at once and the outlet close late.
            Scale.Weight = 400;
            SaveTank(t => { t.TransportOptList[1].Delay = 0; t.TransportOptList[3].Delay = 0.5; });
            Assert.Equal("", Task.ManualStart("输送"));
            Assert.True(IsOpen(FermentData.CODE_PUMP));

            // Reaching Tank.Bottom ends the manual operation without ManualStop; its stop steps
            // then close outlet, transport and pump.
            Scale.Weight = Tank.Bottom;
            WaitFor(() => !Task.IsManualRunning);
            Assert.True(IsOpen(FermentData.CODE_OUT));
            WaitFor(() => !IsOpen(FermentData.CODE_OUT) && !IsOpen(FermentData.CODE_TRANSPORT));
            Assert.False(IsOpen(FermentData.CODE_PUMP));
        }

        [Fact]
        public void StirrerAndHeaterSwitchTheirChannels()
        {
            Task.StartStir();
            Assert.True(Task.IsStir);
            Assert.True(IsOpen(FermentData.CODE_STIR));
            Task.StartHot();
            Assert.True(Task.IsHot);
            Task.StopStir();
            Task.StopHot();
            Assert.False(IsOpen(FermentData.CODE_STIR));
            Assert.False(IsOpen(FermentData.CODE_HOT));
        }

        [Fact]
        public void AutomaticHeatingKeepsTheTemperatureInRangeAboveTheHeatingWeight()
        {
            // The imitated collector reads 23.6 °C.
            Scale.Weight = 400;
            // AutoHot = 1 turns automatic heating on; the weight 400 is above HotLevel 300, and
            // 23.6 °C is below the 25–26 range, so the heater goes on.
            SaveTank(t => { t.AutoHot = 1; t.HotLevel = 300; t.HotLow = 25; t.HotHigh = 26; });
            WaitFor(() => Task.IsHot);

            // A 20–22 range lies below 23.6 °C, so heating stops.
            SaveTank(t => { t.HotLow = 20; t.HotHigh = 22; });
            WaitFor(() => !Task.IsHot);

            SaveTank(t => { t.HotLow = 25; t.HotHigh = 26; });
            WaitFor(() => Task.IsHot);
            // A weight of 100 is under HotLevel 300, so heating stops even though the temperature
            // is below the range.
            Scale.Weight = 100;
            WaitFor(() => !Task.IsHot);
        }

        [Fact]
        public void UpdateComMakesADeviceOfThePortsKind()
        {
            // Port number 5 is unused; UpdateCom builds a ScaleReader for a scale port, a
            // Collector after its kind changes, and drops it when the port is deleted, leaving the
            // tank's relay board in place.
            var port = new ComModel() { No = 5, Kind = ComData.KIND_SCALE, Com = "COM5" };
            ComData.ToAdd(port);
            DeviceManager.UpdateCom();
            Assert.IsType<ScaleReader>(DeviceManager.GetCom(port.Id));

            port.Kind = ComData.KIND_COLLECTOR;
            ComData.ToEdit(port);
            DeviceManager.UpdateCom();
            Assert.IsType<Collector>(DeviceManager.GetCom(port.Id));

            ComData.ToDelete(port.Id);
            DeviceManager.UpdateCom();
            Assert.Null(DeviceManager.GetCom(port.Id));
            Assert.IsType<RelayBoard>(DeviceManager.GetCom(Tank.CtrlId));
        }

        [Fact]
        public void ANewTankGetsItsTaskAndItsPhAddressIsReadAfterUpdateCollector()
        {
            // The new tank shares the first tank's devices and reads pH at address 9; adding it is
            // enough for a task to appear.
            var tank = FermentData.MakeOne();
            tank.No = 3;
            tank.CtrlId = Tank.CtrlId;
            tank.ScaleId = Tank.ScaleId;
            tank.CollectorId = Tank.CollectorId;
            tank.PhAddr = 9;
            FermentData.ToAdd(tank);
            WaitFor(() => TaskManager.Tasks.ContainsKey(tank.Id));

            var collector = DeviceManager.GetCollector(Tank.CollectorId);
            // The collector starts reading address 9 only after UpdateCollector.
            Assert.False(collector.Value.ContainsKey(9));
            DeviceManager.UpdateCollector();
            WaitFor(() => collector.Value.ContainsKey(9));
        }

        [Fact]
        public void TheRelayBoardLogsItsCommandsOnlyWhileDebugging()
        {
            // The log handler receives nothing while IsDebug is false; with it on, each command
            // reports its result.
            var log = new List<string>();
            Relay.Log += log.Add;
            Relay.OpenNum(3);
            Assert.Empty(log);

            Relay.IsDebug = true;
            Relay.OpenNum(3);
            Relay.CloseAllNum();
            Assert.Equal(new[] { "打开3：成功", "全部关闭：成功" }, log);
        }
    }
}
