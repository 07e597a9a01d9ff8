/*
 * Shows one scanned wireless network as a card with connect and remove-profile buttons. SetData
 * stores the interface and network, and it must run before UpdateView or either click handler,
 * since they all read those fields. UpdateView sets which buttons are visible from the network's
 * connected flag and from whether a saved profile matches its SSID. Connecting asks for a password
 * only when the network is secured and has no saved profile.
 */
using DmUI;
using Ferment4.Widgets;
using System;
using System.Windows;
using System.Windows.Controls;
using Wifi;
namespace Ferment4.Cards
{
    /// <summary>
    /// WifiCard.xaml 的交互逻辑
    /// </summary>
    public partial class WifiCard : UserControl
    {
        Wifi.Wlan.WlanAvailableNetwork mNetWork;
        Wifi.WlanClient.WlanInterface mWlanIface;

        public WifiCard()
        {
            InitializeComponent();
        }
        public void SetData( Wifi.WlanClient.WlanInterface face, Wifi.Wlan.WlanAvailableNetwork network)
        {
            this.mWlanIface = face;
            this.mNetWork = network;
        }

        public void UpdateView()
        {
            // The SSID text is used both as the label and as the profile name looked up below.
            var name = WlanHelper.GetStringForSSID(mNetWork.dot11Ssid);
            vName.Text = name;
            var state = mNetWork.flags.HasFlag(Wifi.Wlan.WlanAvailableNetworkFlags.Connected) ;
            if (state) {
                vHas.Visibility = Visibility.Visible;
                vConnect.Visibility = Visibility.Collapsed;
            } 
            else{
                vHas.Visibility = Visibility.Collapsed;
                vConnect.Visibility = Visibility.Visible;
            }

            // Only a secured network with a profile stored under its SSID shows the remove button,
            // so an open network never shows it.
            if (mNetWork.securityEnabled && WlanHelper.HasProfile(mWlanIface, name) )
            {
                vDisconnect.Visibility = Visibility.Visible;
            }
            else {
                vDisconnect.Visibility = Visibility.Collapsed;
            }
        }

        private void vConnect_Click(object sender, RoutedEventArgs e)
        {
            try {
                var ssid = WlanHelper.GetStringForSSID(mNetWork.dot11Ssid);
                // A saved profile lets a secured network connect without asking for the password
                // again.
                if (mNetWork.securityEnabled && !WlanHelper.HasProfile(mWlanIface, ssid))//是否有安全验证
                {
                    string pwd = string.Empty;
                    var wifiPwd = new WifiPwd();
                    // The dialog hands back the password through OK. If it closes without raising
                    // OK, pwd stays empty and no connection is attempted.
                    wifiPwd.OK += (w) =>
                    {
                        pwd = w;
                    };
                    wifiPwd.ShowDialog();
                    if (!string.IsNullOrEmpty(pwd))
                    {
                         WlanHelper.SetAutoConnect(ssid);
                        WlanHelper.ConnetWifi(mWlanIface, mNetWork, pwd);
                    }
                }
                else
                {
                     WlanHelper.SetAutoConnect(ssid);
                    WlanHelper.ConnetWifi(mWlanIface, mNetWork);
                }
            }catch(Exception ex) {
                // Any failure while connecting is shown to the user as a toast.
                Toast.Show(ex.Message);
            }
        }
        // 断开网络
        private void vDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try {
                mWlanIface.DeleteProfile(mNetWork.profileName);
            }
            catch(Exception ) {
                // Failures are ignored silently, so the user gets no feedback.
                return;
            }
        }
    }
}
