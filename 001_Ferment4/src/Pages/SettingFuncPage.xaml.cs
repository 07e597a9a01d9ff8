/*
 * Shows the NetManager UUID and account when loaded, and offers two confirmed actions: clearing
 * the registration and shutting down. Both use a modal Choose dialog. Its OK handler sets a local
 * flag and closes the dialog, and the flag is read after ShowDialog returns.
 */
using DmUI;
using Ferment4Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ferment4.Pages
{
    /// <summary>
    /// SettingFuncPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingFuncPage : UserControl
    {
        public SettingFuncPage()
        {
            InitializeComponent();
        }

        void setKeyboard(UIElement control, int place, double min, double max)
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            vUuid.Text = string.Format("UUID:{0}", NetManager.Uuid);
            vUsername.Text = string.Format("账号:{0}", NetManager.Account);
        }

        private void vExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stays false unless OK is pressed, so closing the dialog any other way does
                // nothing.
                var isOk = false;
                var c = new DmUI.Choose();
                c.SetMessage("确定退出吗？");
                c.OK += () =>
                {
                    isOk = true;
                    c.Close();
                };
                c.ShowDialog();
                if (isOk)
                {
                    // Waits in a busy loop until IsRun reports false, so the core has stopped
                    // before the process is killed.
                    CoreManager.Stop();
                    while (CoreManager.IsRun()) ;
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void vRegister_Click(object sender, RoutedEventArgs e)
        {
            var go = false;
            var cho = new Choose();
            cho.SetMessage("重新注册？");
            cho.OK += () =>
            {
                go = true;
                cho.Close();
            };
            cho.ShowDialog();
            if (go)
            {
                // Reached only when OK set go before the dialog closed.
                NetManager.ClearRegister();
            }
        }
    }

}
