/*
 * Runs the dialog that starts an automatic fermentation-water batch for one tank. The constructor
 * takes the tank's model, passes it to the embedded page and puts its No in the title. The caller
 * should call SetP with its own position and size before the window loads, because on Loaded the
 * window places itself in the bottom-right of that area and then loads the page defaults. Start
 * checks capacity, finds the running task by the model's Id, saves the page history and asks the
 * task to start a MakeFerment job, closing only when no message comes back.
 */
using Ferment4;
using Ferment4.Pages;
using Ferment4Core;
using Ferment4Core.Auto;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace Liquid.Widget
{
    /// <summary>
    /// 制作发酵水页面
    /// </summary>
    public partial class MakeFerment : Window
    {
        /// <summary>
        /// 当前操作的发酵数据
        /// </summary>
        FermentModel mData;

        /// <summary>
        /// 创建时X坐标
        /// </summary>
        double pX;

        /// <summary>
        /// 创建时Y坐标
        /// </summary>
        double pY;

        /// <summary>
        /// 创建时父窗体容器宽度
        /// </summary>
        double pWidth;

        /// <summary>
        /// 创建时父窗体容器高度
        /// </summary>
        double pHeight;

        /// <summary>
        /// 初始化制作发酵水页面
        /// </summary>
        public MakeFerment(FermentModel ferment)
        {
            // vAuto and vTitle are created by InitializeComponent, so it must run before either is
            // used.
            InitializeComponent();
            //保存发酵对象
            mData = ferment;

            //初始化自动制作发酵水页面控件
            vAuto.SetFerment(mData);
            //设置对话框标题
            vTitle.Text = string.Format("制作发酵水-{0}号", mData.No);
        }

        /// <summary>
        /// 设置窗体坐标
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public void SetP(double x, double y, double w, double h)
        {
            // These values are only stored here and take effect when changeP runs on Loaded, so
            // calling SetP after the window has loaded does not move it.
            pX = x;
            pY = y;
            pWidth = w;
            pHeight = h;
        }

        /// <summary>
        /// 设置窗体显示坐标
        /// </summary>
        private void changeP()
        {
            // Example: a parent at x 100 with width 1000 and a window 400 wide gives Left = 100 +
            // 1000 - 400 - 20 = 680, leaving the window's right edge 20 in from the parent's right
            // edge; Top works the same way with the heights.
            Left = pX + pWidth - Width - 20;
            Top = pY + pHeight - Height - 20;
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
        /// 程序窗体可以按住拖动
        /// </summary>
        private void vTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both the title bar border and the title text route here; DragMove needs the left
            // button held, which holds because only MouseLeftButtonDown calls it.
            DragMove();
        }

        /// <summary>
        /// 启动制作发酵水按钮
        /// </summary>
        private void vStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The capacity check comes first, so an over-capacity batch never reaches the task
                // or the saved history.
                if (vAuto.IsWeightOver)
                {
                    DmUI.Toast.Show("超出容量。");
                    return;
                }
                // The task is looked up by the tank's Id, not by the No shown in the title.
                FermentTask task = Ferment4Core.TaskManager.Tasks[mData.Id];
                MakeFermentAutoData autoData = vAuto.GetData();
                // History is saved before the start is tried, so it is kept even when the start
                // returns a message.
                vAuto.SaveHistory();

                // A null or empty result means the job started and the dialog closes; any other
                // text is shown and the dialog stays open so the operator can change the settings.
                string result = task.AutoJob.StartAuto(AutoKind.MakeFerment, autoData);
                if (!string.IsNullOrEmpty(result))
                {
                    DmUI.Toast.Show(result);
                }
                else
                {
                    Close();
                }
            }
            catch (Exception er)
            {
                DmUI.Toast.Show("启动失败");
                return;
            }
        }

        /// <summary>
        /// 设置窗体显示坐标，设置默认值
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            changeP();
            vAuto.SetDataDefault();
        }
    }
}
