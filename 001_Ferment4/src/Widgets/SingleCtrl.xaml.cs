/*
 * Shows and toggles five switches of one fermenter's controller: water, reflux, out, transport and
 * pump. Each switch's number comes from mFerment.SwitchDict under a fixed key, and its state is
 * read and changed through the object DeviceManager.GetZs returns for mFerment.CtrlId.
 * Window_Loaded places the window, refreshes the check boxes and starts a 200 ms timer that keeps
 * refreshing them until Window_Unloaded stops it. The click handlers do not set the boxes
 * themselves; they flip the device state and leave the display to the next tick.
 */
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Concurrent;

namespace Ferment4.Widgets
{
    /// <summary>
    /// SingleCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class SingleCtrl : Window
    {
        /// <summary>
        /// Created only in Window_Loaded, so it is null until the window has loaded. It ticks on
        /// the UI dispatcher, so updateView can set the controls directly.
        /// </summary>
        private  System.Windows.Threading.DispatcherTimer mTimer;

        private FermentModel mFerment;
        double pX;
        double pY;
        double pWidth;
        double pHeight;
        public SingleCtrl(FermentModel ferment)
        {
            mFerment = ferment;
            InitializeComponent();
            vTitle.Text = string.Format("控制-{0}号", mFerment.No);
        }
        public void SetP(double x, double y, double w, double h)
        {
            pX = x;
            pY = y;
            pWidth = w;
            pHeight = h;
        }
        private void changeP()
        {
            this.Left = pX + pWidth - this.Width-20;
            this.Top = pY + pHeight - this.Height-20;
        }

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.Close();
        }
        private void vTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            changeP();
            // Refreshing once before starting the timer keeps the boxes from showing their XAML
            // defaults for the first 200 ms.
            updateView();
            mTimer = new System.Windows.Threading.DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds) with 0,0,0,0,200 gives a 200
            // ms interval, so a switch changed elsewhere shows here within about that time.
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            mTimer.Tick += (w, t) =>
            {
                updateView();
            };
            mTimer.Start();
        }

        private void updateView()
        {
            // Every exception is swallowed. A missing key or a device error leaves the failing box
            // and those after it at their last values, while earlier boxes are already updated;
            // the next tick tries again.
            try
            {
                var dict = mFerment.SwitchDict;
                // GetZs is called again for each switch, so each box reflects a separate status
                // read.
                vWater.IsChecked = DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(dict["WATER"]);
                vBackflow.IsChecked = DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(dict["REFLUX"]);
                vOut.IsChecked = DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(dict["OUT"]);
                vTransport.IsChecked = DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(dict["TRANSPORT"]);
                vPump.IsChecked = DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(dict["PUMP"]);
            }
            catch (Exception ex)
            {

            }
        }

        private void vWater_Click(object sender, RoutedEventArgs e)
        {
            // Toggles from the device's current status rather than from the box, whose IsChecked
            // the next tick overwrites anyway. For example, if the device reports WATER open,
            // CloseNum is sent.
            try
            {
                bool isSuccess;
                if (DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(mFerment.SwitchDict["WATER"]))
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).CloseNum(mFerment.SwitchDict["WATER"]);
                }
                else
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).OpenNum(mFerment.SwitchDict["WATER"]);
                }
                // A false return and an exception both end in the same failure toast; the box is
                // corrected on the next tick.
                if (!isSuccess)
                {
                    DmUI.Toast.Show("控制失败");
                }
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("控制失败");
            }
        }

        /// <summary>
        /// Same read-then-toggle pattern as vWater_Click, for the OUT switch.
        /// </summary>
        private void vOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isSuccess;
                if (DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(mFerment.SwitchDict["OUT"]))
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).CloseNum(mFerment.SwitchDict["OUT"]);
                }
                else
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).OpenNum(mFerment.SwitchDict["OUT"]);
                }
                if (!isSuccess)
                {
                    DmUI.Toast.Show("控制失败");
                }
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("控制失败");
            }
        }

        /// <summary>
        /// Same pattern for the REFLUX switch, shown in vBackflow.
        /// </summary>
        private void vBackflow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isSuccess;
                if (DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(mFerment.SwitchDict["REFLUX"]))
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).CloseNum(mFerment.SwitchDict["REFLUX"]);
                }
                else
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).OpenNum(mFerment.SwitchDict["REFLUX"]);
                }
                if (!isSuccess)
                {
                    DmUI.Toast.Show("控制失败");
                }
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("控制失败");
            }
        }

        /// <summary>
        /// Same pattern for the PUMP switch.
        /// </summary>
        private void vPump_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isSuccess;
                if (DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(mFerment.SwitchDict["PUMP"]))
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).CloseNum(mFerment.SwitchDict["PUMP"]);
                }
                else
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).OpenNum(mFerment.SwitchDict["PUMP"]);
                }
                if (!isSuccess)
                {
                    DmUI.Toast.Show("控制失败");
                }
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("控制失败");
            }
        }

        /// <summary>
        /// Same pattern for the TRANSPORT switch.
        /// </summary>
        private void vTransport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isSuccess;
                if (DeviceManager.GetZs(mFerment.CtrlId).GetNumStatus(mFerment.SwitchDict["TRANSPORT"]))
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).CloseNum(mFerment.SwitchDict["TRANSPORT"]);
                }
                else
                {
                    isSuccess = DeviceManager.GetZs(mFerment.CtrlId).OpenNum(mFerment.SwitchDict["TRANSPORT"]);
                }
                if (!isSuccess)
                {
                    DmUI.Toast.Show("控制失败");
                }
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("控制失败");
            }
        }

        /// <summary>
        /// Stops the timer so it no longer reads the device once the window is gone. The null check
        /// covers an unload without a prior Loaded.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }
    }
}
