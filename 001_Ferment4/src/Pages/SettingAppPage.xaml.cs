/*
 * Lists nearby wireless networks page by page and handles the device actions on the settings
 * screen. Loading reads the first WLAN interface, keeps one entry per SSID, sorts by signal
 * quality, and draws three cards for the current page. A two-second timer repeats this and
 * refreshes the reachability checkbox until the control unloads. The previous/next handlers keep
 * mPage within 1..mTotalPage and redraw through changePage. Update and remote help need
 * NetManager.Accessible, while shutdown and restart ask first, stop the core, wait for it, then
 * run the Windows shutdown command.
 */
using DmUI;
using Ferment4.Cards;
using Ferment4Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Wifi;
using Wifi.Wlan;

namespace Ferment4.Pages
{
    /// <summary>
    /// SettingAppPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingAppPage : System.Windows.Controls.UserControl
    {
        public SettingAppPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a modal NumKey limited to min..max with place decimal places, and on Ok writes the
        /// entered value into the control, which must be a TextBlock.
        /// </summary>
        void setKeyboard(UIElement control, int place, double min, double max)
        {
            var key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            key.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                key.Close();
            };
            key.ShowDialog();
        }

        /// <summary>
        /// Set on each loadWifi and handed to every WifiCard, so cards act on the same interface
        /// the list came from.
        /// </summary>
        WlanClient.WlanInterface mWlanIface;
        List<WlanAvailableNetwork> mNetWorkList = new List<WlanAvailableNetwork>();
        /// <summary>
        /// One-based page number; changePage turns it into the slice starting at (mPage - 1) *
        /// PAGE_SIZE.
        /// </summary>
        int mPage;
        int mTotalPage;
        const int PAGE_SIZE = 3;

        DispatcherTimer mTimer;
        private void loadWifi()
        {
            var client = new WlanClient();
            mWlanIface = client.Interfaces[0];
            mNetWorkList.Clear();
            var lst = mWlanIface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.None);
            List<string> ssidList = new List<string>();
            // Keeps the first entry returned for each SSID, so duplicates are dropped before
            // sorting.
            foreach (var w in lst)
            {
                var ssid = WlanHelper.GetStringForSSID(w.dot11Ssid);
                if (!ssidList.Contains(ssid))
                {
                    mNetWorkList.Add(w);
                    ssidList.Add(ssid);
                }
            }
            // Comparing b to a gives descending quality, strongest network first.
            mNetWorkList.Sort((WlanAvailableNetwork a, WlanAvailableNetwork b) => {
                return b.wlanSignalQuality.CompareTo(a.wlanSignalQuality);
            });
            // Integer division gives 7 networks → 6 / 3 + 1 = 3 pages, and an empty list gives
            // (-1) / 3 + 1 = 1 page.
            mTotalPage = (mNetWorkList.Count - 1) / PAGE_SIZE + 1;
            // Pulls the page back when a refresh shrinks the list, so the slice is never past the
            // end.
            if (mPage > mTotalPage)
            {
                mPage = mTotalPage;
            }
            changePage();
        }

        private void changePage()
        {
            vWifi.Children.Clear();
            // For page 2 this shows indices 3 to 5, stopping early on a short last page.
            for (int i = (mPage - 1) * PAGE_SIZE; i < mPage * PAGE_SIZE && i < mNetWorkList.Count; i++)
            {
                var w = new Ferment4.Cards.WifiCard();
                w.SetData(mWlanIface, mNetWorkList[i]);
                w.UpdateView();
                vWifi.Children.Add(w);
            }
            vWifiPage.Text = string.Format("{0}/{1}", mPage, mTotalPage);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load starts from the first page before the first fill.
            mPage = 1;
            loadWifi();
            vWifiNet.IsChecked = NetManager.Accessible;
            mTimer = new DispatcherTimer();
            mTimer.Interval = new TimeSpan(0, 0, 2);
            // Rebuilds the current page from a fresh scan, and exceptions are dropped so later
            // ticks still run.
            mTimer.Tick += (w, t) => {
                try
                {
                    vWifiNet.IsChecked = NetManager.Accessible;
                    loadWifi();
                }
                catch (Exception)
                {

                }
            };
            mTimer.Start();
        }

        private void vAlarm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 1, 999);
        }

        private void vTankCapacity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 1, 9999);
        }

        private void vTankLow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 0, 999);
        }

        private void vWifiPre_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The page is already first, so nothing changes.
            if (mPage == 1)
            {
                return;
            }
            mPage--;
            changePage();
        }

        private void vWifiNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The page is already last, so nothing changes.
            if (mPage == mTotalPage)
            {
                return;
            }
            mPage++;
            changePage();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Null when the control unloads before it ever loaded.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        private void vUpdate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Both online actions stop with a toast when the internet is not reachable.
                if (!NetManager.Accessible)
                {
                    Toast.Show("未联网");
                    return;
                }
                Process.Start("explorer.exe", "https://vendor.example/ferment4");
            }
            catch (Exception w)
            {

            }
        }

        private void vRemote_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!NetManager.Accessible)
                {
                    Toast.Show("未联网");
                    return;
                }
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "remote.exe");
            }
            catch (Exception w)
            {
                Toast.Show("启动失败");
            }
        }

        private void vClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var ok = false;
                Choose ch = new Choose();
                ch.SetMessage("关机？");
                // ShowDialog blocks until the dialog closes, and ok becomes true only through this
                // OK handler.
                ch.OK += () =>
                {
                    ok = true;
                    ch.Close();
                };
                ch.ShowDialog();
                if (ok)
                {
                    CoreManager.Stop();
                    // Loops until the core reports it has stopped, so the machine goes down only
                    // after the core has finished.
                    while (CoreManager.IsRun())
                    {

                    }
                    // -s with a zero delay powers off at once.
                    var cmd = string.Format("shutdown -s -t {0}", 0);
                    Process.Start("cmd.exe", "/C " + cmd);
                }
            }
            catch (Exception w)
            {

            }
        }

        private void vRestart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var ok = false;
                Choose ch = new Choose();
                ch.SetMessage("重启？");
                ch.OK += () =>
                {
                    ok = true;
                    ch.Close();
                };
                ch.ShowDialog();
                if (ok)
                {
                    CoreManager.Stop();
                    while (CoreManager.IsRun())
                    {

                    }
                    // -r restarts instead of powering off, after the same stop-and-wait sequence.
                    var cmd = string.Format("shutdown -r -t {0}", 0);
                    Process.Start("cmd.exe", "/C " + cmd);
                }
            }
            catch (Exception w)
            {

            }
        }
    }
}
