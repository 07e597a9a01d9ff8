/*
 * Edits the stored fermentation tanks one record at a time. On load it fills the three device
 * combo boxes from ComData lists 0, 1 and 2. It then calls loadData, whose list selection fires
 * vList_SelectionChanged, which copies the chosen record into the fields through dataToView.
 * Numeric fields change only through the NumKey dialog that setKeyboard opens. Save parses every
 * field back into mData and adds or edits it depending on whether Id is 0. The device lists must
 * be filled before dataToView runs, because it indexes them.
 */
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Ferment4.Pages
{
    /// <summary>
    /// SettingFermentPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingFermentPage : UserControl
    {
        /// <summary>
        /// The record currently shown and shared by every handler; an Id of 0 marks a record made
        /// by add() that is not stored yet.
        /// </summary>
        FermentModel mData;
        List<FermentModel> mList;
        /// <summary>
        /// These device lists keep the same order as the items of their combo boxes, so a combo
        /// index maps straight to an entry here.
        /// </summary>
        List<ComModel> mCtrl;
        List<ComModel> mScale;
        List<ComModel> mCollector;
        public SettingFermentPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the keypad modally with the given decimal places and min/max. On OK the entered
        /// value is written as text into control, which must be a TextBlock. The keypad always
        /// starts at 0 rather than at the field's current value.
        /// </summary>
        void setKeyboard(UIElement control,int place,double min,double max)
        {
            var key = new DmUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            key.Ok += (System.Windows.Forms.Control s, double w) =>
            {
                //控件改变事件不知道为什么不执行，所以在加一个设置
                (control as System.Windows.Controls.TextBlock).Text = w.ToString();
                //模拟确定，返回数据
                key.Close();
            };
            key.ShowDialog();
        }
        //读取数据
        void loadData()
        {
            mList = FermentData.GetList();
            vList.Items.Clear();
            // With no tanks stored there is nothing to select, so the page switches to adding a
            // new record.
            if (mList.Count == 0)
            {
                add();
                dataToView();
                return;
            }
            // Keeps the previous mData selected after a reload by matching Id. If mData is null or
            // its Id is gone, index 0 is used. Example: after saving the record with Id 7 that
            // sits third in mList, i becomes 2.
            var i = 0;
            for (var k = 0; k < mList.Count; k++)
            {
                if (mData != null)
                {
                    if (mData.Id == mList[k].Id)
                    {
                        i = k;
                    }
                }
                vList.Items.Add("编号" + mList[k].No.ToString());
            }
            // Clearing the items reset the selection to -1, so this assignment raises
            // SelectionChanged, which loads mList[i] into the fields.
            vList.SelectedIndex = i;
        }
        //增加
        void add()
        {
            // The new record is not stored here; it reaches FermentData only when Save runs.
            mData = FermentData.MakeOne();
        }

        //修改数据到界面
        void dataToView()
        {
            // Id 0 means unsaved, so the header shows add mode in green; otherwise it shows edit
            // mode in blue.
            if (mData.Id == 0)
            {
                vHeadName.Text = "增加发酵罐";
                vHead.Background = Brushes.Green;
            }
            else
            {
                vHeadName.Text = "编辑发酵罐";
                vHead.Background = Brushes.CornflowerBlue;
            }
            // When no device Id matches (for example a new record or a removed device), the first
            // device is shown, and a later Save stores that first device.
            var k = 0;
            for(var i=0;i<mCtrl.Count;i++)
            {
                if(mData.CtrlId == mCtrl[i].Id)
                {
                    k = i;
                    break;
                }
            }
            this.vCtrlId.SelectedIndex = k;
            k = 0;
            for (var i = 0; i < mScale.Count; i++)
            {
                if (mData.ScaleId == mScale[i].Id)
                {
                    k = i;
                    break;
                }
            }
            this.vScaleId.SelectedIndex = k;
            k = 0;
            for (var i = 0; i < mCollector.Count; i++)
            {
                if (mData.CollectorId == mCollector[i].Id)
                {
                    k = i;
                    break;
                }
            }
            this.vCollectorId.SelectedIndex = k;
            vNo.Text = mData.No.ToString();
            vPhAddr.Text = mData.PhAddr.ToString();
            vHotLevel.Text = mData.HotLevel.ToString();
            // SwitchDict must hold all seven keys. A missing key throws, leaving the later fields
            // showing old values.
            vOutNum.Text = mData.SwitchDict["OUT"].ToString();
            vWaterNum.Text = mData.SwitchDict["WATER"].ToString();
            vPumpNum.Text = mData.SwitchDict["PUMP"].ToString();
            vStirNum.Text = mData.SwitchDict["STIR"].ToString();
            vRefluxNum.Text = mData.SwitchDict["REFLUX"].ToString();
            vTransportNum.Text = mData.SwitchDict["TRANSPORT"].ToString();
            vHotNum.Text = mData.SwitchDict["HOT"].ToString();
        }
        //选择发酵罐
        private void vList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (vList.SelectedIndex > -1)
                {
                    // mList and the list items are built in the same loop, so their indexes
                    // correspond.
                    mData = mList[vList.SelectedIndex];
                    dataToView(); 
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                mCtrl = ComData.GetList(ComData.KIND_CTRL);
                foreach (var i in mCtrl)
                {
                    this.vCtrlId.Items.Add(i.No);
                }
                mScale = ComData.GetList(ComData.KIND_SCALE);
                foreach (var i in mScale)
                {
                    this.vScaleId.Items.Add(i.No);
                }
                mCollector = ComData.GetList(ComData.KIND_COLLECTOR);
                foreach (var i in mCollector)
                {
                    this.vCollectorId.Items.Add(i.No);
                }
                loadData();
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("加载失败");
            }
        }

        private void vNo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tank number, a whole number from 1 to 999.
            setKeyboard(sender as UIElement, 0, 1, 999);
        }

        private void vNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shared by all seven switch-channel fields: whole numbers from 0 to 99.
            setKeyboard(sender as UIElement, 0, 0, 99);
        }

        private void vPhAddr_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sensor address, a whole number from 1 to 200.
            setKeyboard(sender as UIElement, 0, 1, 200);
        }

        private void vAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                add();
                dataToView();
            }
            catch (Exception ex)
            {

            }
        }

        private void vDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Deletes whatever record mData holds, then reloads. Because that Id no longer
                // exists, the first tank is selected, or a new record is started when none remain.
                if (vList.SelectedIndex > -1)
                {
                    FermentData.ToDelete(mData.Id);
                    loadData();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void vSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The number is checked against other records (mData's own Id excluded) before
                // anything is assigned, so a duplicate leaves mData untouched.
                var no = int.Parse(this.vNo.Text);
                if (FermentData.IsNoExist(mData.Id, no))
                {
                    DmUI.Toast.Show("编号已存在");
                    return;
                }
                mData.No = no;
                // A parse failure or an empty combo (SelectedIndex -1) throws partway through. The
                // save is reported as failed, leaving mData partly updated but not stored.
                mData.PhAddr = int.Parse(this.vPhAddr.Text);
                mData.CtrlId = mCtrl[this.vCtrlId.SelectedIndex].Id;
                mData.ScaleId = mScale[this.vScaleId.SelectedIndex].Id;
                mData.CollectorId = mCollector[this.vCollectorId.SelectedIndex].Id;
                mData.HotLevel = double.Parse(this.vHotLevel.Text);
                mData.SwitchDict["OUT"] = int.Parse(this.vOutNum.Text);
                mData.SwitchDict["PUMP"] = int.Parse(this.vPumpNum.Text);
                mData.SwitchDict["REFLUX"] = int.Parse(this.vRefluxNum.Text);
                mData.SwitchDict["STIR"] = int.Parse(this.vStirNum.Text);
                mData.SwitchDict["TRANSPORT"] = int.Parse(this.vTransportNum.Text);
                mData.SwitchDict["WATER"] = int.Parse(this.vWaterNum.Text);
                mData.SwitchDict["HOT"] = int.Parse(this.vHotNum.Text);
                // Id 0 selects insert; any other Id selects update.
                if (mData.Id == 0)
                {
                    FermentData.ToAdd(mData);
                }
                else
                {
                    FermentData.ToEdit(mData);
                }
                DmUI.Toast.Show("保存成功");
                // The collectors are refreshed after the stored data changes. loadData then
                // reselects mData when its Id matches a stored record.
                DeviceManager.UpdateCollector();
                loadData();
            }
            catch (Exception ex)
            {
                DmUI.Toast.Show("保存失败");
            }
        }

        private void vHotLevel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Heating level, with one decimal place, from 0 to 9999.
            setKeyboard(sender as UIElement, 1, 0, 9999);
        }
    }
}
