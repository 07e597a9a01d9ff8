/*
 * Runs the core's relay board, scale and pH collector over real serial links: for each port socat
 * makes a pair of linked pseudo-terminals, the core's port is pointed at one end with imitation
 * off, and a device from the Devices namespace serves the other end. Commands then go through the
 * board, and weights and pH values set on the served devices are read by the core. A board whose
 * far end nobody serves is expected to time out and be marked faulty. The socat processes are
 * killed in Dispose after the core has stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Every socat started here, killed only after base.Dispose has stopped the core that holds
        /// their terminals.
        /// </summary>
        private readonly List<Process> mSocats = new List<Process>();

        private string[] ptyPair()
        {
            // A unique base name per pair; socat creates links name-a and name-b, and the real
            // terminal paths behind them are returned once both exist.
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

        /// <summary>
        /// Points the core's port at one end of a new pair and returns the other end.
        /// </summary>
        private string connect(int comId)
        {
            var pair = ptyPair();
            var com = ComData.GetList().Single(c => c.Id == comId);
            com.Com = pair[1];
            ComData.ToEdit(com);
            // Imitation is switched off before UpdateCom, so the rebuilt device opens the new
            // terminal.
            DeviceManager.GetCom(comId).ImitateMode = false;
            DeviceManager.UpdateCom();
            return pair[0];
        }

        [Fact]
        public void RelayChannelsWeightAndPhGoThroughTheSerialPorts()
        {
            var scale = new Scale();
            var collector = new PhCollector();
            new Relay().Serve(connect(Tank.CtrlId));
            scale.Serve(connect(Tank.ScaleId));
            collector.Serve(connect(Tank.CollectorId));
            WaitFor(() => Relay.IsConnect);

            var stir = Tank.SwitchDict[FermentData.CODE_STIR];
            Task.StartStir();
            Assert.True(Relay.QueryNum(stir));
            Task.StopStir();
            Assert.False(Relay.QueryNum(stir));
            Assert.True(Relay.OpenAllNum());
            // After OpenAllNum the channel RelayBoard.NUM also reads as open.
            Assert.True(Relay.QueryNum(RelayBoard.NUM));
            Assert.False(Relay.IsFault);

            scale.SetWeight(123.4);
            WaitFor(() => Math.Abs(Scale.Weight - 123.4) < 1e-9);

            collector.SetValue(Tank.PhAddr, 6.5, 30.2);
            var values = DeviceManager.GetCollector(Tank.CollectorId).Value;
            WaitFor(() => values[Tank.PhAddr][0] == 6.5 && values[Tank.PhAddr][1] == 30.2);
        }

        [Fact]
        public void ARelayBoardThatDoesNotAnswerCountsATimeoutAndIsFaulty()
        {
            // Nothing serves the other end, so the board never answers; the command fails,
            // TimeoutError grows and IsFault is set.
            connect(Tank.CtrlId);
            WaitFor(() => Relay.IsConnect);
            Assert.False(Relay.OpenNum(1));
            Assert.True(Relay.IsFault);
            Assert.True(Relay.TimeoutError > 0);
        }
    }
}
