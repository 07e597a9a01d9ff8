/*
 * Shows one serial port record, refreshes its live link status on demand, and offers editing,
 * deletion and, for Kind 0 only, a debug window. SetData must be called before any button is used.
 * Edit and delete raise Changed so a subscriber can reload the list.
 */
using DmUI;
using Ferement4.Widgets;
using Ferment4.Widgets;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ferment4.Cards
{
    /// <summary>
    /// 通讯口
    /// </summary>
    public partial class ComCard : UserControl
    {
        ComModel mData = null;

        public ComCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised after every edit dialog closes, even if nothing was saved, and after a confirmed
        /// delete.
        /// </summary>
        public event Action Changed;

        public void SetData(ComModel data)
        {
            mData = data;
            vNo.Text = string.Format("编号：{0}", mData.No);
            vKind.Text = string.Format("种类：{0}", ViewHelper.GetComKind(mData.Kind));
            vCom.Text = string.Format("串口：{0}", mData.Com);
            // Hidden rather than Collapsed, so the icon row keeps the same layout for every kind.
            if (mData.Kind == ComData.KIND_CTRL)
            {
                vDebug.Visibility = Visibility.Visible;
            }
            else
            {
                vDebug.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the port's status from DeviceManager by Id on every call. A null Error is shown as
        /// a normal connection.
        /// </summary>
        public void Update()
        {
            if(mData != null)
            {
                vStatus.Text = string.Format("状态：{0}", Ferment4Core.DeviceManager.GetCom(mData.Id).Error ?? "连接正常");
                vConnectError.Text = string.Format("连接错误：{0}", Ferment4Core.DeviceManager.GetCom(mData.Id).ConnectError);
                vTimeoutError.Text = string.Format("超时错误：{0}", Ferment4Core.DeviceManager.GetCom(mData.Id).TimeoutError);
            }
        }

        private void vEdit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ComSave s = new ComSave();
            s.SetData(mData);
            s.ShowDialog();
            Changed?.Invoke();
        }

        private void vDel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ports that other settings still use cannot be deleted.
            if(!ComData.CanDel(mData.Id))
            {
                Toast.Show("有关联配置，不能删除！");
                return;
            }
            // ShowDialog blocks until the dialog closes, and only the OK handler sets ok, so
            // closing the dialog any other way cancels the delete.
            bool ok = false;
            Choose cho = new Choose();
            cho.SetMessage("确定删除?");
            cho.OK += () =>
            {
                ok = true;
                cho.Close();
            };
            cho.ShowDialog();

            if (ok)
            {
                ComData.ToDelete(mData.Id);
                Changed?.Invoke();
            }
        }

        private void vDebug_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Checked again here, not just by hiding the icon.
            if (mData.Kind == ComData.KIND_CTRL)
            {
                DeviceZw w = new DeviceZw();
                w.SetData(mData);
                w.ShowDialog();
            }
        }
    }
}
