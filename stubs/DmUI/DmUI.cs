/*
 * Stand-in for the DmUI touch-panel control library, which the NuGet registry reachable here does
 * not serve. It holds only what the pages call: Toast, a message that closes itself; Choose, a
 * confirm dialog whose confirm button raises OK; NumKey, a numeric keypad that raises Ok with the
 * typed value when it lies within its range. The windows are built in code.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace DmUI
{
    /// <summary>
    /// 自动关闭的提示
    /// </summary>
    public static class Toast
    {
        // 显示的毫秒数
        private const int SHOW_TIME = 2000;

        public static void Show(string message)
        {
            var win = new Window()
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
                Background = Brushes.Black,
                Content = new TextBlock() { Text = message, Foreground = Brushes.White, FontSize = 24, Margin = new Thickness(24, 12, 24, 12) }
            };
            var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(SHOW_TIME) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                win.Close();
            };
            win.Show();
            timer.Start();
        }
    }

    /// <summary>
    /// 对话框的共同外观
    /// </summary>
    public class PanelWindow : Window
    {
        public PanelWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
        }

        protected static Button MakeButton(string text, RoutedEventHandler click)
        {
            var button = new Button() { Content = text, FontSize = 24, MinWidth = 72, MinHeight = 56, Margin = new Thickness(4) };
            button.Click += click;
            return button;
        }

        protected void SetPanel(params UIElement[] children)
        {
            var panel = new StackPanel() { Margin = new Thickness(12) };
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
            Content = new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
        }
    }

    /// <summary>
    /// 确认对话框：确定按钮触发OK，取消按钮关闭
    /// </summary>
    public class Choose : PanelWindow
    {
        private readonly TextBlock vMessage = new TextBlock() { FontSize = 24, Margin = new Thickness(4, 4, 4, 16) };

        public event Action OK;

        public Choose()
        {
            var buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(MakeButton("确定", (s, e) => OK?.Invoke()));
            buttons.Children.Add(MakeButton("取消", (s, e) => Close()));
            SetPanel(vMessage, buttons);
        }

        public void SetMessage(string message)
        {
            vMessage.Text = message;
        }
    }

    /// <summary>
    /// 数字键盘：确定时数值在最小值与最大值之间才触发Ok
    /// </summary>
    public class NumKey : PanelWindow
    {
        private readonly TextBlock vNum = new TextBlock() { FontSize = 32, TextAlignment = TextAlignment.Right, Margin = new Thickness(4) };
        private readonly TextBlock vTip = new TextBlock() { Foreground = Brushes.Red, Margin = new Thickness(4) };

        private string mText = "0";
        // 第一次按键替换初始值
        private bool mIsNew = true;
        private int mPlace;
        private double mMin = double.MinValue;
        private double mMax = double.MaxValue;
        private System.Windows.Forms.Control mControl;

        public event Action<System.Windows.Forms.Control, double> Ok;

        public NumKey()
        {
            var keys = new UniformGrid() { Columns = 3 };
            foreach (var key in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", ".", "0", "←" })
            {
                keys.Children.Add(MakeButton(key, (s, e) => press(key)));
            }
            keys.Children.Add(MakeButton("清除", (s, e) => setText("")));
            keys.Children.Add(MakeButton("取消", (s, e) => Close()));
            keys.Children.Add(MakeButton("确定", (s, e) => confirm()));
            SetPanel(vNum, vTip, keys);
            show();
        }

        public void SetNum(double num)
        {
            mText = num.ToString(CultureInfo.InvariantCulture);
            mIsNew = true;
            show();
        }

        /* 小数位数 */
        public void SetPlace(int place)
        {
            mPlace = place;
        }

        public void SetMin(double min)
        {
            mMin = min;
        }

        public void SetMax(double max)
        {
            mMax = max;
        }

        public void SetControl(System.Windows.Forms.Control control)
        {
            mControl = control;
        }

        private void press(string key)
        {
            var text = mIsNew ? "" : mText;
            int dot = text.IndexOf('.');
            if (key == "←")
            {
                text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
            }
            else if (key == ".")
            {
                if (mPlace > 0 && dot < 0)
                {
                    text = (text.Length == 0 ? "0" : text) + ".";
                }
            }
            else if (dot < 0 || text.Length - dot - 1 < mPlace)
            {
                text = text == "0" ? key : text + key;
            }
            setText(text);
        }

        private void setText(string text)
        {
            mText = text;
            mIsNew = false;
            vTip.Text = string.Empty;
            show();
        }

        private void show()
        {
            vNum.Text = mText.Length == 0 ? "0" : mText;
        }

        private void confirm()
        {
            double num;
            if (!double.TryParse(vNum.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out num) || num < mMin || num > mMax)
            {
                vTip.Text = string.Format("请输入{0}~{1}", mMin, mMax);
                return;
            }
            Ok?.Invoke(mControl, num);
        }
    }
}
