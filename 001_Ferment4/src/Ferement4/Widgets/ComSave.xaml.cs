/*
 * Adds or edits one serial-port link record. The constructor fills the kind list and the port
 * list, and SetData must be called before saving, because saving writes straight into the object
 * it was given. The number is entered on a numeric keypad. Saving rejects zero or a number that is
 * already taken, copies the fields back, adds or edits depending on whether the Id is above zero,
 * and then has the device manager reload its links.
 */
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ferement4.Widgets
{
    /// <summary>
    /// 新增，修改通讯窗体
    /// </summary>
    public partial class ComSave : Window
    {
        /// <summary>
        /// 初始化通讯编辑页面
        /// </summary>
        public ComSave()
        {
            InitializeComponent();
            // Item order matters: the selected index 0, 1 or 2 is stored as Kind, and
            // ViewHelper.GetComKind maps those same indexes back to these names.
            vKind.Items.Add("控制");
            vKind.Items.Add("称重");
            vKind.Items.Add("采集");
            freshCom();
        }

        /// <summary>
        /// 当前通讯数据
        /// </summary>
        ComModel mData;

        /// <summary>
        /// 设置数据到控件
        /// </summary>
        public void SetData(ComModel data)
        {
            // An Id above zero marks an existing record; the same test decides below whether
            // saving edits or adds.
            mData = data;
            if (mData.Id > 0)
            {
                vTitle.Text = "编辑通讯";
            }
            else
            {
                vTitle.Text = "新增通讯";
            }
            vCom.Text = mData.Com;
            vKind.SelectedIndex = mData.Kind;
            // Saving parses this text back into an int and refuses the value 0.
            vNo.Text = mData.No.ToString();
        }

        /// <summary>
        /// 扫描可用通讯口
        /// </summary>
        private void freshCom()
        {
            // The list is cleared first so repeated scans don't duplicate ports, and the blank
            // first entry lets a link be saved with no port.
            vCom.Items.Clear();
            vCom.Items.Add("");

            // GetPortNames lists the ports present on this machine at the moment of the call, so
            // the list is only as current as the last scan.
            foreach (string com in System.IO.Ports.SerialPort.GetPortNames())
            {
                vCom.Items.Add(com);
            }
        }

        /// <summary>
        /// 设置数字键盘
        /// </summary>
        /// <param name="control">操作控件</param>
        /// <param name="place">小数数位</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            // The keypad always starts from 0 rather than the number already shown.
            DmUI.NumKey key = new DmUI.NumKey();

            /**
             *1. 调用键盘方法，设置初始值，设置小数位数，最小值与最大值
             */
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());

            /**
             *2. 通过按键操作进行设定输入值。
             */
            key.Ok += (s, w) =>
            {
                (control as System.Windows.Controls.TextBlock).Text = w.ToString();
                // Closing the keypad inside Ok ends the ShowDialog call below, so setKeyboard
                // returns only after a value is chosen or the keypad is closed.
                key.Close();
            };

            /**
             * 3.显示键盘界面
             */
            key.ShowDialog();
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        private void vSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int no = int.Parse(vNo.Text);
                if (no == 0)
                {
                    DmUI.Toast.Show("未设置编号");
                    return;
                }
                // Both checks run before any field of mData changes, so a rejected save leaves the
                // record as it was.
                if (ComData.IsNoExist(mData.Id, no))
                {
                    DmUI.Toast.Show("编号已存在");
                    return;
                }
                // The values go into the same object passed to SetData, which is then stored as an
                // edit or a new record.
                mData.No = no;
                mData.Com = vCom.Text;
                mData.Kind = vKind.SelectedIndex;
                if (mData.Id > 0)
                {
                    ComData.ToEdit(mData);
                }
                else
                {
                    ComData.ToAdd(mData);
                }
                // The device manager reloads its links only after the record is stored, so it sees
                // the new port and kind.
                DeviceManager.UpdateCom();
                Close();
            }
            catch (Exception er)
            {
                return;
            }
        }

        /// <summary>
        /// 进行数值输入
        /// </summary>
        private void vNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A place of 0 means no decimals, and the range 1 to 999 keeps 0 out of anything
            // entered here.
            setKeyboard(vNo, 0, 1, 999);
        }

        /// <summary>
        /// 刷新端口列表
        /// </summary>
        private void vCom_DropDownOpened(object sender, EventArgs e)
        {
            // Rescanning each time the list opens picks up ports attached after the dialog was
            // created.
            freshCom();
        }
    }
}
