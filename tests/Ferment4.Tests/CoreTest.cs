using System;
using System.Diagnostics;
using System.Threading;
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using Ferment4Device;
using Newtonsoft.Json;
using Xunit;

namespace Ferment4.Tests
{
    /// <summary>
    /// Starts the core on a new database, with every device in its ImitateMode, and stops it afterwards.
    /// Tank is the first stored tank and Task its task.
    /// </summary>
    public class CoreTest : TempDatabase
    {
        protected FermentModel Tank;
        protected FermentTask Task;
        protected RelayBoard Relay;
        protected WeighScale Scale;

        public CoreTest()
        {
            // Nothing listens on port 1 of this machine.
            NetManager.ServerUrl = "http://127.0.0.1:1/register";
            CoreManager.Start();
            foreach (var com in ComData.GetList())
            {
                DeviceManager.GetCom(com.Id).ImitateMode = true;
            }
            Tank = FermentData.GetList()[0];
            Task = TaskManager.Tasks[Tank.Id];
            Relay = DeviceManager.GetZs(Tank.CtrlId);
            Scale = DeviceManager.GetWw(Tank.ScaleId);
        }

        public override void Dispose()
        {
            CoreManager.Stop();
            WaitFor(() => !CoreManager.IsRun());
            base.Dispose();
        }

        protected bool IsOpen(string code)
        {
            return Relay.GetNumStatus(Tank.SwitchDict[code]);
        }

        /// <summary>
        /// Saves a change of the tank and waits until the task has read it.
        /// </summary>
        protected void SaveTank(Action<FermentModel> change)
        {
            change(Tank);
            FermentData.ToEdit(Tank);
            WaitFor(() => JsonConvert.SerializeObject(Task.Data) == JsonConvert.SerializeObject(Tank));
        }

        protected static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }
    }
}
