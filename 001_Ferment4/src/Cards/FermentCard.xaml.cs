/*
 * A WPF card shows one fermenter's live state and passes operator clicks to its running task.
 * SetData stores the fermenter model. UpdateView then reads the scale, the sensor collector and
 * the main controller through DeviceManager, and the task from TaskManager.Tasks keyed by the
 * model Id, and writes them into the controls. The event handlers look up the same task and toggle
 * manual operations, the automatic job, timing, stirring and heating, showing any returned message
 * as a toast. SetData must run before UpdateView or any handler, and UpdateView and every handler
 * discard all exceptions in an empty catch.
 */
#region using

using DmUI;
using Ferment4.Pages;
using Ferment4.Widgets;
using Ferment4Core;
using Ferment4Core.Auto;
using Ferment4Data;
using Ferment4Data.Models;
using Liquid.Widget;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion using

namespace Ferment4.Cards
{
    /// <summary>
    /// FermentCard.xaml 的交互逻辑
    /// </summary>
    public partial class FermentCard : UserControl
    {
        #region Var

        /// <summary>
        /// Fermenter model set by SetData and null until then. Its Id keys TaskManager.Tasks, and
        /// ScaleId, CollectorId and CtrlId pick the devices read by UpdateView and the handlers.
        /// </summary>
        private FermentModel mData;
        /// <summary>
        /// One page instance is reused for the card's lifetime. UpdateView attaches it to vData
        /// while an automatic job runs and detaches it otherwise.
        /// </summary>
        private MakeFermentInfoPage vMakeFermentAuto = new MakeFermentInfoPage();

        #endregion Var

        #region Method

        public FermentCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only stores the reference and does not refresh the controls, so call UpdateView
        /// afterwards. vAutoHot_Click later changes and saves this same object.
        /// </summary>
        public void SetData(FermentModel ferment)
        {
            mData = ferment;
        }

        /// <summary>
        /// Refreshes every section from current device and task state. All sections share one try
        /// block, so an exception, such as a missing task key or a missing SwitchDict key, stops
        /// the remaining sections and leaves their old values on screen.
        /// </summary>
        public void UpdateView()
        {
            try
            {
                // For example, No 3 shows as "3号".
                vNo.Text = string.Format("{0}号",mData.No);

                #region btn

                // AutoHot is stored as an int where 1 means on, so any other value shows
                // unchecked.
                vAutoHot.IsChecked = mData.AutoHot == 1;
                // For example, HotLow 30 and HotHigh 35 show as "30°C-35°C".
                vHotDistance.Content = string.Format("{0}°C-{1}°C", mData.HotLow, mData.HotHigh);

                #endregion btn

                #region 地磅

                var ww = DeviceManager.GetWw(mData.ScaleId);
                // The fault flag wins over the reading. Otherwise the weight shows with one
                // decimal, so 125.46 becomes "125.5KG".
                if (ww.IsFault)
                {
                    vScale.Text = "通讯异常";
                }
                else
                {
                    vScale.Text = string.Format("{0:f1}KG", ww.Weight);
                }

                #endregion 地磅

                #region 传感器

                // PH and temperature are read only when both a collector and a PH address are
                // configured (values above zero); otherwise both labels are hidden.
                if (mData.CollectorId > 0 && mData.PhAddr > 0)
                {
                    var collector = DeviceManager.GetCollector(mData.CollectorId);
                    // An address missing from the Fault map shows dashes, just like a faulted one.
                    // For a healthy address, Value[address][0] is PH and Value[address][1] is
                    // temperature.
                    if (collector.Fault.ContainsKey(mData.PhAddr))
                    {
                        if (collector.Fault[mData.PhAddr])
                        {
                            vPh.Text = "PH:-";
                            vTemp.Text = "-°C";
                        }
                        else
                        {
                            vPh.Text = string.Format("PH:{0:f1}", collector.Value[mData.PhAddr][0]);
                            vTemp.Text = string.Format("{0:f1}°C", collector.Value[mData.PhAddr][1]);
                        }
                    }
                    else
                    {
                        vPh.Text = "PH:-";
                        vTemp.Text = "-°C";
                    }
                }
                else
                {
                    vPh.Visibility = Visibility.Hidden;
                    vTemp.Visibility = Visibility.Hidden;
                }

                #endregion 传感器

                #region 手动

                // Throws if no task exists for this Id, which ends the refresh. A manual-operation
                // button is checked only when a manual run is active and its OptName matches the
                // button's name, so at most one of the three is checked.
                var task = TaskManager.Tasks[mData.Id];
                vWater.IsChecked = task.IsManualRunning && task.OptName == "加水";
                vReflux.IsChecked = task.IsManualRunning && task.OptName == "回流";
                vTransport.IsChecked = task.IsManualRunning && task.OptName == "输送";
                vStir.IsChecked = task.IsStir;
                vHot.IsChecked = task.IsHot;

                #endregion 手动

                #region 状态

                // Each valve's output number is looked up in SwitchDict under a fixed key.
                // GetNumStatus then reports that output's state on controller CtrlId.
                vValveWater.IsChecked = DeviceManager.GetZs(mData.CtrlId).GetNumStatus(mData.SwitchDict["WATER"]);
                vValveOut.IsChecked = DeviceManager.GetZs(mData.CtrlId).GetNumStatus(mData.SwitchDict["OUT"]);
                vValveTransport.IsChecked = DeviceManager.GetZs(mData.CtrlId).GetNumStatus(mData.SwitchDict["TRANSPORT"]);
                vValvePump.IsChecked = DeviceManager.GetZs(mData.CtrlId).GetNumStatus(mData.SwitchDict["PUMP"]);
                vValveReflux.IsChecked = DeviceManager.GetZs(mData.CtrlId).GetNumStatus(mData.SwitchDict["REFLUX"]);

                #endregion 状态

                #region 自动发酵

                // While a job runs, the name, step, status and control buttons reflect it. When no
                // job runs, the card resets to the stopped layout and shows only the start button
                // vAuto.
                if (task.AutoJob.IsRunning)
                {
                    vAutoName.Text = string.Format("自动功能：{0}", ViewHelper.GetAutoName(task.AutoJob.Kind));

                    if (task.AutoJob.Kind == AutoKind.MakeFerment)
                    {
                        var ferment = task.AutoJob.Auto as MakeFermentAuto;
                        if (ferment != null)
                        {
                            var nextStr = string.Empty;
                            // A next time is added only in the Mix step and only once NextTime has
                            // been set away from DateTime.MinValue, for example "步骤：…[14:05:00]".
                            if (ferment.Step == MakeFermentAutoStep.Mix && ferment.NextTime != DateTime.MinValue)
                            {
                                nextStr = "[" + ferment.NextTime.ToString("HH:mm:ss") + "]";
                            }

                            vAutoStep.Text = string.Format("步骤：{0}{1}", ViewHelper.GetMakeFeedStep(ferment.Step), nextStr);
                        }
                        else
                        {
                            vAutoStep.Text = "步骤：无";
                        }
                    }
                    else
                    {
                        vAutoStep.Text = "步骤：无";
                    }

                    if (task.AutoJob.IsSuspend)
                    {
                        vAutoStatus.Text = "状态：暂停";
                    }
                    else
                    {
                        vAutoStatus.Text = "状态：运行";
                    }

                    vAutoSuspend.IsChecked = task.AutoJob.IsSuspend;

                    // Auto can be null while a job runs; in that case the start, skip and error
                    // indicators all stay hidden.
                    if (task.AutoJob.Auto != null && task.AutoJob.Auto.IsStart)
                    {
                        vAutoStart.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        vAutoStart.Visibility = System.Windows.Visibility.Hidden;
                    }

                    if (task.AutoJob.Auto != null && task.AutoJob.Auto.CanSkip())
                    {
                        vAutoSkip.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        vAutoSkip.Visibility = System.Windows.Visibility.Hidden;
                    }

                    if (task.AutoJob.Auto != null && task.AutoJob.Auto.IsAlarmError)
                    {
                        vAutoError.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        vAutoError.Visibility = System.Windows.Visibility.Hidden;
                    }

                    vAutoSuspend.Visibility = System.Windows.Visibility.Visible;
                    vAutoStop.Visibility = System.Windows.Visibility.Visible;
                    vAuto.Visibility = System.Windows.Visibility.Hidden;

                    // Re-attaches the shared page on each refresh and lets it load its own data by
                    // fermenter Id.
                    vData.Child = vMakeFermentAuto;
                    vMakeFermentAuto.UpdateView(mData.Id);
                }
                else
                {
                    vAutoName.Text = "自动功能：无";
                    vAutoStep.Text = "步骤：无";
                    vAutoStatus.Text = "状态：停止";
                    vAutoSuspend.Visibility = System.Windows.Visibility.Hidden;
                    vAutoStop.Visibility = System.Windows.Visibility.Hidden;
                    vAuto.Visibility = System.Windows.Visibility.Visible;

                    vAutoSkip.Visibility = System.Windows.Visibility.Hidden;
                    vAutoError.Visibility = System.Windows.Visibility.Hidden;

                    vData.Child = null;
                    vAutoStart.Visibility = System.Windows.Visibility.Hidden;
                }

                #endregion 自动发酵

                #region 定时

                // StartTime is in minutes: 545 becomes 545/60 = 9 and 545%60 = 5, shown as
                // "定时：09:05".
                var timingModel = task.TimingJob.GetNext();
                if (timingModel != null)
                {
                    vTimingTime.Text = string.Format("定时：{0:D2}:{1:D2}", timingModel.StartTime / 60, timingModel.StartTime % 60);
                    vTimingName.Text = string.Format("功能：{0}", ViewHelper.GetTimingAuto(timingModel.AutoType));
                }
                else
                {
                    vTimingTime.Text = "定时：无";
                    vTimingName.Text = "功能：无";
                }

                // Checked means timing is active, so it is the inverse of IsSuspend.
                vTimingSuspend.IsChecked = !task.TimingJob.IsSuspend;

                #endregion 定时

                #region 自动搅拌

                if (task.StirJob.IsAuto)
                {
                    vAutoStir.IsChecked = true;
                    if (task.StirJob.IsGap)
                    {
                        vAutoStir.Content = "间隔";
                    }
                    else
                    {
                        vAutoStir.Content = "运行";
                    }

                    vAutoStirRun.Visibility = System.Windows.Visibility.Visible;
                    vAutoStirMinute.Text = string.Format("运行{0}分钟", task.StirJob.Minute);
                    if (task.StirJob.Gap > 0)
                    {
                        vAutoStirGap.Text = string.Format("间隔{0}分钟", task.StirJob.Gap);
                        vAutoStirGap.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        vAutoStirGap.Visibility = System.Windows.Visibility.Hidden;
                    }

                    // Shows the time elapsed since StirJob.NextTime. The custom format prints only
                    // the span's hours component with no days, so 25 hours shows as "01:00:00",
                    // and a NextTime in the future prints without a minus sign.
                    vAutoStirTime.Text = (DateTime.Now - task.StirJob.NextTime).ToString(@"hh\:mm\:ss");
                }
                else
                {
                    vAutoStir.IsChecked = false;
                    vAutoStir.Content = "运行";
                    vAutoStirRun.Visibility = System.Windows.Visibility.Hidden;
                }

                #endregion 自动搅拌
                #region 错误
                // Loss of connection is checked before a communication fault, so a disconnected
                // controller always shows the connection message.
                if (!DeviceManager.GetZs(mData.CtrlId).IsConnect)
                {
                    vCtrlError.Visibility = Visibility.Visible;
                    vCtrlError.Content = "主控连接错误";
                }
                else if (DeviceManager.GetZs(mData.CtrlId).IsFault)
                {
                    vCtrlError.Visibility = Visibility.Visible;
                    vCtrlError.Content = "主控通讯错误";
                }
                else
                {
                    vCtrlError.Visibility = Visibility.Hidden;
                }
                #endregion 错误
            }
            catch (Exception)
            { }
        }

        #endregion Method

        #region Event

        #region 手动

        /// <summary>
        /// Toggles the water-adding manual operation: stops it if it is the one running, otherwise
        /// asks the task to start it. A non-empty returned string is shown as a toast, while an
        /// empty one shows nothing.
        /// </summary>
        private void vWater_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                string result;
                if (task.IsManualRunning && task.OptName == "加水")
                {
                    result = task.ManualStop();
                }
                else
                {
                    result = task.ManualStart("加水");
                }

                if (!string.IsNullOrEmpty(result))
                {
                    Toast.Show(result);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same toggle pattern as vWater_Click, for the reflux operation.
        /// </summary>
        private void vReflux_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                string result;
                if (task.IsManualRunning && task.OptName == "回流")
                {
                    result = task.ManualStop();
                }
                else
                {
                    result = task.ManualStart("回流");
                }

                if (!string.IsNullOrEmpty(result))
                {
                    Toast.Show(result);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Toggles the transport operation but refuses to start it once the scale weight is at or
        /// below Bottom. For example, with Bottom 50, a weight of 50 shows "已达底量". Stopping a
        /// running transport is never blocked.
        /// </summary>
        private void vTransport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                var ww = DeviceManager.GetWw(mData.ScaleId);
                if (ww.Weight <= mData.Bottom && !(task.IsManualRunning && task.OptName == "输送"))
                {
                    Toast.Show("已达底量");
                    return;
                }
                string result;
                if (task.IsManualRunning && task.OptName == "输送")
                {
                    result = task.ManualStop();
                }
                else
                {
                    result = task.ManualStart("输送");
                }

                if (!string.IsNullOrEmpty(result))
                {
                    Toast.Show(result);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Toggles stirring from the task's IsStir flag. The stir calls return no message, so
        /// nothing is shown.
        /// </summary>
        private void vStir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                if (task.IsStir)
                {
                    task.StopStir();
                }
                else
                {
                    task.StartStir();
                }
            }
            catch (Exception)
            { }
        }

        #endregion 手动

        #region 自动发酵

        /// <summary>
        /// Suspends a running automatic job or resumes a suspended one, and shows any message
        /// returned by Recover or Suspend.
        /// </summary>
        private void vAutoSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string result = string.Empty;
                var task = TaskManager.Tasks[mData.Id];
                if (task.AutoJob.IsSuspend)
                {
                    result = task.AutoJob.Recover();
                }
                else
                {
                    result = task.AutoJob.Suspend();
                }

                if (!string.IsNullOrEmpty(result))
                {
                    Toast.Show(result);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Calls Skip without checking CanSkip. UpdateView shows vAutoSkip only when CanSkip is
        /// true.
        /// </summary>
        private void vAutoSkip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                if (task.AutoJob.Auto != null)
                {
                    task.AutoJob.Auto.Skip();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Asks for confirmation in a modal dialog first. isOk becomes true only through the OK
        /// callback, so closing the dialog any other way leaves the job running.
        /// </summary>
        private void vAutoStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = string.Empty;
                var task = TaskManager.Tasks[mData.Id];
                var isOk = false;
                var choose = new Choose();
                choose.SetMessage("确定停止吗？");
                choose.OK += () =>
                {
                    isOk = true;
                    choose.Close();
                };
                choose.ShowDialog();

                if (isOk)
                {
                    result = task.AutoJob.End();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Toast.Show(result);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the make-ferment dialog, placed from the card's offset relative to its visual
        /// parent and its rendered size.
        /// </summary>
        private void vMakeFerment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new MakeFerment(mData);
                var point = VisualTreeHelper.GetOffset(this);
                win.SetP(point.X, point.Y, this.ActualWidth, this.ActualHeight);
                win.ShowDialog();
            }
            catch (Exception)
            { }
        }
        #endregion 自动发酵

        #region 定时

        /// <summary>
        /// Toggles timing between suspended and active. No message is returned or shown.
        /// </summary>
        private void vTimingSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                if (task.TimingJob.IsSuspend)
                {
                    task.TimingJob.Recover();
                }
                else
                {
                    task.TimingJob.Suspend();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the timing editor for this fermenter without positioning it over the card.
        /// </summary>
        private void vTiming_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var win = new TimingWin(mData);
                win.ShowDialog();
            }
            catch (Exception)
            { }
        }

        #endregion 定时

        #region 配置

        /// <summary>
        /// Opens the single-control dialog for this fermenter, positioned over the card like the
        /// other card dialogs.
        /// </summary>
        private void vSwitch_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var win = new SingleCtrl(mData);
                var point = VisualTreeHelper.GetOffset(this);
                win.SetP(point.X, point.Y, this.ActualWidth, this.ActualHeight);
                win.ShowDialog();
            }
            catch (Exception)
            { }
        }

        #endregion 配置

        #region 自动搅拌

        /// <summary>
        /// While auto stirring is on, a click stops it at once. While it is off, the click opens
        /// the StirAuto dialog instead of starting directly.
        /// </summary>
        private void vAutoStir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                if (task.StirJob.IsAuto)
                {
                    task.StirJob.StopAuto();
                }
                else
                {
                    var win = new StirAuto(mData);
                    var point = VisualTreeHelper.GetOffset(this);
                    win.SetP(point.X, point.Y, this.ActualWidth, this.ActualHeight);
                    win.ShowDialog();
                }
            }
            catch (Exception)
            { }
        }

        #endregion 自动搅拌
        #region 加热

        /// <summary>
        /// Flips AutoHot between 1 and 0, turning any value other than 1 into 1, and saves the
        /// model through FermentData.ToEdit. The checkbox follows on the next UpdateView.
        /// </summary>
        private void vAutoHot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mData.AutoHot = mData.AutoHot == 1 ? 0 : 1;
                FermentData.ToEdit(mData);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the heating-range dialog, positioned over the card.
        /// </summary>
        private void vHotDistance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new HotAuto(mData);
                var point = VisualTreeHelper.GetOffset(this);
                win.SetP(point.X, point.Y, this.ActualWidth, this.ActualHeight);
                win.ShowDialog();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Starting the heater is blocked when the scale is faulted or the weight is below
        /// HotLevel. For example, HotLevel 200 with 180 KG shows the toast. Starting is also
        /// blocked while automatic heating is on, but stopping a running heater is never blocked.
        /// </summary>
        private void vHot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = TaskManager.Tasks[mData.Id];
                var ww = DeviceManager.GetWw(mData.ScaleId);
                if (!task.IsHot && (ww.IsFault || ww.Weight < mData.HotLevel))
                {
                    Toast.Show(string.Format("要达到{0}KG加热底重。", mData.HotLevel));
                    return;
                }

                if (!task.IsHot && mData.AutoHot == 1)
                {
                    Toast.Show("已设置自动加热");
                    return;
                }

                if (task.IsHot)
                {
                    task.StopHot();
                }
                else
                {
                    task.StartHot();
                }
            }
            catch (Exception)
            { }
        }
        #endregion 加热

        #endregion Event
    }
}
