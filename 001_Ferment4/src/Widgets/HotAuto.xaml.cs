/*
 * Lets the user view and change one fermenter's automatic heating limits, HotHigh and HotLow. The
 * constructor fills the two text blocks from the model. Tapping either one opens a modal NumKey
 * keypad, and its Ok handler writes the value to the text block, to the matching model field and
 * to storage through FermentData.ToEdit. SetP must be called before the window loads, because
 * Window_Loaded uses those values to place it.
 */
using Ferment4Core;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DmUI;
using System.Windows.Forms;
using Ferment4Data;

namespace Ferment4.Widgets
{
    /// <summary>
    /// HotAuto.xaml 的交互逻辑
    /// </summary>
    public partial class HotAuto : Window
    {
        private FermentModel mFerment;
        double pX;
        double pY;
        double pWidth;
        double pHeight;
        public HotAuto(FermentModel ferment)
        {
            mFerment = ferment;
            InitializeComponent();
            vTitle.Text = string.Format("自动加热温度-{0}号",mFerment.No);
            vHigh.Text = mFerment.HotHigh.ToString();
            vLow.Text = mFerment.HotLow.ToString();
        }
        public void SetP(double x,double y,double w,double h)
        {
            pX = x;
            pY = y;
            pWidth = w;
            pHeight = h;
        }
        /// <summary>
        /// Puts the window 20 units in from the bottom-right corner of the rectangle given to SetP.
        /// For example, pX 100, pWidth 800 and Width 300 give Left = 100 + 800 - 300 - 20 = 580.
        /// </summary>
        private void changeP()
        {
            this.Left = pX + pWidth - this.Width - 20;
            this.Top = pY + pHeight - this.Height - 20;
        }
        /// <summary>
        /// 数字键盘
        /// </summary>
        /// <param name="control"></param>
        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            NumKey numKey = new NumKey();
            numKey.SetNum(0);
            numKey.SetPlace(place);
            numKey.SetMin(min);
            numKey.SetMax(max);
            numKey.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                // Any control other than vLow is treated as the high limit. Each Ok saves at once,
                // so there is no separate confirm step.
                if (control == vLow)
                {
                    mFerment.HotLow =  w;
                }
                else
                {
                    mFerment.HotHigh = w;
                }
                FermentData.ToEdit(mFerment);
                numKey.Close();
            };
            numKey.ShowDialog();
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
        }
        private void vLow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both limits use one decimal place and a range of 0 to 100.
            setKeyboard(sender as UIElement,1, 0, 100);
        }
        private void vHigh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement,1, 0, 100);

        }
    }
}
