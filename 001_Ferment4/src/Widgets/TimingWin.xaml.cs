/*
 * Shows one tank's daily timed jobs in a list and edits one of them at a time in the form on the
 * right. mList holds the stored jobs, and ShowList holds the matching display rows in the same order.
 * mData is the job in the form, and dataToView copies it into the hour and minute fields and a new
 * MakeFermentPage. Saving or deleting writes through TimingData and then calls the tank's
 * TimingJob.Update. loadData then rebuilds the list and selects a row again, so the form always
 * shows the current job.
 */
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ferment4Core.Auto;
using Ferment4.Pages;
using Ferment4Core;

namespace Ferment4.Widgets
{
    /// <summary>
    /// TimingWin.xaml 的交互逻辑
    /// </summary>
    public partial class TimingWin : Window
    {
        /// <summary>
        /// The tank being edited: its Id filters TimingData and is the key into TaskManager.Tasks.
        /// </summary>
        private FermentModel mFerment;
        /// <summary>
        /// Job shown in the form; Id 0 marks a job not yet stored, which decides add versus edit.
        /// </summary>
        private TimingModel mData;
        /// <summary>
        /// Indexed in step with ShowList, so a list index is also an mList index.
        /// </summary>
        private List<TimingModel> mList;
        private MakeFermentPage vMakeFeed;
        public TimingWin(FermentModel ferment)
        {
            mFerment = ferment;
            InitializeComponent();
            vAutoType.Items.Add(ViewHelper.GetTimingAuto(TimingData.TYPE_MAKE_FERMENT));
            // loadData clears this first row once the window has loaded.
            ShowList = new ObservableCollection<ShowItem>();
            vList.ItemsSource = ShowList;
            ShowList.Add(new ShowItem() {Nm = "制作液态料",Tm="08:00" });
            vTitle.Text = "定时-" + mFerment.No.ToString() + "号";
           
            Top = 300;
            // Centres horizontally, e.g. on a 1920-pixel screen: (1920 - 900) / 2 = 510.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;

        }
        private void setKeyboard(UIElement control,int place,double min,double max)
        {
            DmUI.NumKey key = new DmUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            // Writes the entered number into the tapped TextBlock; vSave later reads it back with
            // int.Parse.
            key.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                key.Close();
            };
            key.ShowDialog();
        }
        private void add()
        {
            mData = new TimingModel();
            mData.AutoType = TimingData.TYPE_MAKE_FERMENT;
            // Minutes after midnight, so 360 is 06:00.
            mData.StartTime = 360;
            mData.FermentId = mFerment.Id;
            // Clearing the selection makes vList_SelectionChanged skip the -1 index, so mData
            // stays the new job.
            vList.SelectedIndex = -1;
        }
        private void dataToView()
        {
            // A fresh page for every job, so no recipe values carry over; vSave reads this
            // instance.
            vMakeFeed = new MakeFermentPage();
            vMakeFeed.SetFerment(mFerment);
            vAuto.Child = vMakeFeed;

            vHour.Text = ViewHelper.GetHour(mData.StartTime).ToString();
            vMinute.Text =ViewHelper.GetMinute(mData.StartTime).ToString();
            vAutoType.SelectedIndex = mData.AutoType;

            // Id 0 means unsaved, so there is nothing to delete and the recipe page starts from
            // defaults.
            if (mData.Id == 0)
            {
                vDelete.Visibility = Visibility.Collapsed;
                vHead.Background = Brushes.Green;
                vHeadName.Text = "增加定时";
                vMakeFeed.SetDataDefault();
            }
            else
            {
                vHead.Background = Brushes.CornflowerBlue;
                vHeadName.Text = "编辑定时";
                vDelete.Visibility = Visibility.Visible;
                var data = MakeFermentAutoData.GetObject(mData.Auto);
                vMakeFeed.SetData(data);
            }
        }
        private void loadData()
        {
            mList = TimingData.GetList(mFerment.Id);
            ShowList.Clear();
            if (mList.Count==0)
            {
                // With no stored jobs the form opens straight on a new job.
                add();
                dataToView();
                return;
            }
            // Keeps the job just saved or viewed selected by matching Id; otherwise the first row
            // is selected.
            int index = 0;
            for (int i = 0; i < mList.Count; i++)
            {
                if (mData!=null && mData.Id == mList[i].Id)
                {
                    index = i;
                }
                // Shows StartTime as hh:mm, e.g. 485 gives 485/60 = 8 and 485%60 = 5, so "08:05".
                ShowList.Add(new ShowItem() { Nm = ViewHelper.GetTimingAuto(mList[i].AutoType), Tm = $"{mList[i].StartTime / 60:D2}:{mList[i].StartTime % 60:D2}" });
            }
            // When the index changes, vList_SelectionChanged loads that mList entry into mData and
            // rebuilds the form.
            vList.SelectedIndex = index;


        }
        private void vBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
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
            try
            {
                loadData();
            }
            catch (Exception)
            {
                DmUI.Toast.Show("加载失败");
            }
        }

        private void vList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (vList.SelectedIndex>-1)
                {
                    mData = mList[vList.SelectedIndex];
                    dataToView();
                }
            }
            catch (Exception)
            {
            }
        }

        private void vSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is stored when the recipe is over the tank's capacity.
                if (vMakeFeed.IsWeightOver)
                {
                    DmUI.Toast.Show("超出容量。");
                    return;
                }
                var data = vMakeFeed.GetData();
                mData.Auto = data.GetData();
                mData.StartTime = ViewHelper.GetTime(int.Parse(vHour.Text), int.Parse(vMinute.Text));
                mData.AutoType = vAutoType.SelectedIndex;

                // For a new job, the Id returned by ToAdd is stored so that loadData selects the
                // new row.
                if (mData.Id==0)
                {
                    mData.Id = TimingData.ToAdd(mData);
                }
                else
                {
                    TimingData.ToEdit(mData);
                }
                // Comes after the database write, so the scheduler reloads the jobs as they are
                // now stored.
                Ferment4Core.TaskManager.Tasks[mFerment.Id].TimingJob.Update();
                DmUI.Toast.Show("保存成功");
                vMakeFeed.SaveHistory();
                loadData();
            }
            catch (Exception)
            {
                DmUI.Toast.Show("保存失败");
            }
        }

        public ObservableCollection<ShowItem> ShowList
        {
            get;set;
        }

        private void vAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                add();
                dataToView();
            }
            catch (Exception)
            {
            }
        }

        private void vDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (vList.SelectedIndex>-1)
                {
                    // mData is the selected job here, because selection set it.
                    TimingData.ToDelete(mData.Id);
                    Ferment4Core.TaskManager.Tasks[mFerment.Id].TimingJob.Update();

                    loadData();
                }
            }
            catch (Exception)
            {
                DmUI.Toast.Show("删除失败");
            }
        }

        private void vHour_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Limits the hour to 0–23; the minute handler below uses 0–59.
            setKeyboard(sender as UIElement, 0, 0, 23);
        }

        private void vMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0, 59);
        }

        public class ShowItem
        {
            /// <summary>
            /// Bound by the list template: Tm is the larger time line and Nm the job type under it.
            /// </summary>
            public string Tm { get; set; }
            public string Nm { get; set; }
        }
    }
}
