/*
 * Stand-in for the Windows WLAN service and its managed wrapper (namespaces Wifi and Wifi.Wlan),
 * which the NuGet registry reachable here does not serve and which needs Windows. It holds only
 * what SettingAppPage and WifiCard call. One interface, its networks and its saved profiles are
 * kept in memory for the life of the process; the networks are a few sample ones, since there is
 * no radio. Connecting saves the profile and marks that network connected, DeleteProfile removes
 * the profile and the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Wifi.Wlan;

namespace Wifi.Wlan
{
    public enum WlanGetAvailableNetworkFlags
    {
        None = 0
    }

    [Flags]
    public enum WlanAvailableNetworkFlags
    {
        Connected = 1
    }

    public struct Dot11Ssid
    {
        public uint SSIDLength;
        public byte[] SSID;
    }

    public struct WlanAvailableNetwork
    {
        public string profileName;
        public Dot11Ssid dot11Ssid;
        public uint wlanSignalQuality;
        public bool securityEnabled;
        public WlanAvailableNetworkFlags flags;
    }
}

namespace Wifi
{
    public class WlanClient
    {
        // 唯一的网卡，整个进程共用
        private static readonly WlanInterface mInterface = new WlanInterface();

        public WlanInterface[] Interfaces
        {
            get { return new[] { mInterface }; }
        }

        public class WlanInterface
        {
            // 网络名称、信号质量、是否加密
            private readonly List<WlanAvailableNetwork> mNetworks = new List<WlanAvailableNetwork>()
            {
                make("Station-WiFi", 82, true),
                make("Office", 64, true),
                make("Station-WiFi", 40, true),
                make("Guest", 35, false),
                make("Workshop", 20, true)
            };

            // 已保存的配置：名称对应密码
            internal readonly Dictionary<string, string> Profiles = new Dictionary<string, string>();

            // 当前连接的网络
            internal string Connected;

            public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
            {
                return mNetworks.Select(n =>
                {
                    var ssid = WlanHelper.GetStringForSSID(n.dot11Ssid);
                    n.profileName = Profiles.ContainsKey(ssid) ? ssid : "";
                    n.flags = ssid == Connected ? WlanAvailableNetworkFlags.Connected : 0;
                    return n;
                }).ToArray();
            }

            public void DeleteProfile(string profileName)
            {
                Profiles.Remove(profileName);
                if (Connected == profileName)
                {
                    Connected = null;
                }
            }

            private static WlanAvailableNetwork make(string ssid, uint quality, bool security)
            {
                var bytes = Encoding.UTF8.GetBytes(ssid);
                return new WlanAvailableNetwork()
                {
                    dot11Ssid = new Dot11Ssid() { SSID = bytes, SSIDLength = (uint)bytes.Length },
                    wlanSignalQuality = quality,
                    securityEnabled = security
                };
            }
        }
    }

    public static class WlanHelper
    {
        // 设置为自动连接的网络
        private static readonly HashSet<string> mAutoConnect = new HashSet<string>();

        public static string GetStringForSSID(Dot11Ssid ssid)
        {
            return Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        public static bool HasProfile(WlanClient.WlanInterface face, string name)
        {
            return face.Profiles.ContainsKey(name);
        }

        public static void SetAutoConnect(string ssid)
        {
            mAutoConnect.Add(ssid);
        }

        /* 用已保存的配置或开放网络连接 */
        public static void ConnetWifi(WlanClient.WlanInterface face, WlanAvailableNetwork network)
        {
            var ssid = GetStringForSSID(network.dot11Ssid);
            if (network.securityEnabled && !face.Profiles.ContainsKey(ssid))
            {
                throw new InvalidOperationException("需要密码");
            }
            ConnetWifi(face, network, face.Profiles.TryGetValue(ssid, out var password) ? password : "");
        }

        /* 保存配置并连接 */
        public static void ConnetWifi(WlanClient.WlanInterface face, WlanAvailableNetwork network, string password)
        {
            var ssid = GetStringForSSID(network.dot11Ssid);
            face.Profiles[ssid] = password;
            face.Connected = ssid;
        }
    }
}
