/*
 * Tests registration against a local licence server: a stored key and info alone do not register
 * the panel, the panel sees the server come and go, and ClearRegister empties both settings.
 */
using System.Net;
using System.Net.Sockets;
using Ferment4Core;
using Ferment4Data;
using Xunit;

namespace Ferment4.Tests
{
    public class NetTests : CoreTest
    {
        [Fact]
        public void ARefusingOrMissingServerLeavesThePanelUnregistered()
        {
            // A registration stored earlier does not register the panel by itself.
            ConfigData.UpdateValue(ConfigData.REGISTER_KEY, "stored");
            ConfigData.UpdateValue(ConfigData.REGISTER_INFO, "someone");

            // Binding port 0 gets a free port number, which is released again for the licence
            // server to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var server = LicenceServer.Program.Start(prefix);
            NetManager.ServerUrl = prefix + "register";
            WaitFor(() => NetManager.Accessible);
            Assert.False(NetManager.IsKey);
            Assert.Equal("", NetManager.Account);

            server.Stop();
            WaitFor(() => !NetManager.Accessible);
            Assert.False(NetManager.IsKey);

            NetManager.ClearRegister();
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_KEY));
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_INFO));
        }
    }
}
