using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Devices;
using Ferment4Core;
using Ferment4Data;
using Ferment4Device;
using Xunit;

namespace Ferment4.Tests
{
    /// <summary>
    /// The core's ports pointed at the device stand-in, each through a pair of pseudo-terminals made by socat.
    /// </summary>
    public class SerialTests : CoreTest
    {
        private readonly List<Process> mSocats = new List<Process>();

        private string[] ptyPair()
        {
            var link = Path.Combine(Path.GetTempPath(), "ferment4-pty-" + Guid.NewGuid().ToString("N"));
            mSocats.Add(Process.Start("socat", $"pty,raw,echo=0,link={link}-a pty,raw,echo=0,link={link}-b"));
            WaitFor(() => File.Exists(link + "-a") && File.Exists(link + "-b"));
            return new[] { new FileInfo(link + "-a").ResolveLinkTarget(true).FullName, new FileInfo(link + "-b").ResolveLinkTarget(true).FullName };
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (var socat in mSocats)
            {
                socat.Kill();
            }
        }

        [Fact]
        public void RelayChannelsWeightAndPhGoThroughTheSerialPorts()
        {
            var relay = new Relay();
            var scale = new Scale();
            var collector = new PhCollector();
            var devices = new Dictionary<int, SimDevice>() { { Tank.CtrlId, relay }, { Tank.ScaleId, scale }, { Tank.CollectorId, collector } };
            foreach (var com in ComData.GetList())
            {
                if (devices.TryGetValue(com.Id, out var device))
                {
                    var pair = ptyPair();
                    device.Serve(pair[0]);
                    com.Com = pair[1];
                    ComData.ToEdit(com);
                    DeviceManager.GetCom(com.Id).ImitateMode = false;
                }
            }
            DeviceManager.UpdateCom();
            WaitFor(() => Relay.IsConnect);

            var stir = Tank.SwitchDict[FermentData.CODE_STIR];
            Task.StartStir();
            Assert.True(Relay.QueryNum(stir));
            Task.StopStir();
            Assert.False(Relay.QueryNum(stir));
            Assert.True(Relay.OpenAllNum());
            Assert.True(Relay.QueryNum(RelayBoard.NUM));
            Assert.False(Relay.IsFault);

            scale.SetWeight(123.4);
            WaitFor(() => Math.Abs(Scale.Weight - 123.4) < 1e-9);

            collector.SetValue(Tank.PhAddr, 6.5, 30.2);
            var values = DeviceManager.GetCollector(Tank.CollectorId).Value;
            WaitFor(() => values[Tank.PhAddr][0] == 6.5 && values[Tank.PhAddr][1] == 30.2);
        }
    }
}
