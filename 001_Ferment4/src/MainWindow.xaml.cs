/*
 * Runs the full-screen main window: a header with a logo, a registration notice, a clock and a
 * settings button above a content area that switches between the home and settings pages. On
 * Loaded the notice is hidden, a half-second timer starts refreshing the clock and the notice from
 * NetManager.IsKey, and the home page is shown. On Closed the timer stops and the process ends.
 */
using Ferment4.Pages;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ferment4
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 界面显示定时器
        /// </summary>
        DispatcherTimer mTimer;

        /// <summary>
        /// 初始化程序主界面
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //设置启动位置
            this.Left = 0d;
            // The window is first sized to the primary screen and then maximized, so it covers
            // that screen even before the maximized state takes effect.
            this.Top = 0d;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// 系统设置按钮打开设置页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click builds a new page, so any state held by the page shown before is dropped.
            vContent.Child = new SettingPage();
        }

        /// <summary>
        /// 标志按钮打开主页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            vContent.Child = new HomePage();
        }
        /// <summary>
        /// 页面加载时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //设置未注册提示状态隐藏
            vRegister.Visibility = Visibility.Collapsed;
            //初始化主界面定时器
            mTimer = new DispatcherTimer();
            // At a 500 ms interval the clock is never more than half a second behind, and the
            // notice stays hidden until the first tick.
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            // A DispatcherTimer raises Tick on the UI thread, which lets this handler set the
            // controls directly.
            mTimer.Tick += (w, t) =>
            {
                try
                {
                    //设置注册显示状态
                    vRegister.Visibility = Ferment4Core.NetManager.IsKey ? Visibility.Collapsed : Visibility.Visible;
                    //设置显示时间
                    vDateTime.Text = DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss");
                }
                catch (Exception er)
                {
                    return;
                }
            };
            mTimer.Start();
            //程序缺省打开主页
            vContent.Child = new HomePage();
        }

        /// <summary>
        /// 关闭系统界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // mTimer is only created in Window_Loaded, so it is null if the window closes before
            // it has loaded.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            //退出当前进程
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
