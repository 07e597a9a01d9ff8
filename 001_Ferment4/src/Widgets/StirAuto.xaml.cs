/*
 * Starts automatic stirring for one fermenter with minute and gap values. Window_Loaded places the
 * window and fills both fields from the stored STIR_AUTO_MINUTE and STIR_AUTO_GAP settings.
 * Tapping a field opens a whole-number keypad that changes only the text. vStart_Click parses the
 * two texts, starts the fermenter's StirJob with them, saves them as the next defaults and closes
 * the window.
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
using DmUI;
using System.Windows.Forms;

namespace Ferment4.Widgets
{
    /// <summary>
    /// StirAuto.xaml 的交互逻辑
    /// </summary>
    public partial class StirAuto : Window
    {

        private FermentModel mFerment;
        double pX;
        double pY;
        double pWidth;
        double pHeight;
        public StirAuto(FermentModel ferment)
        {
            mFerment = ferment;
            InitializeComponent();
            vTitle.Text = string.Format("自动搅拌-{0}号", mFerment.No);
        }
        public void SetP(double x, double y, double w, double h)
        {
            pX = x;
            pY = y;
            pWidth = w;
            pHeight = h;
        }
        private void changeP()
        {
            this.Left = pX + pWidth - this.Width-20;
            this.Top = pY + pHeight - this.Height-20;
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
            // Only the text block changes here; nothing reaches the model or the settings until
            // vStart_Click runs.
            numKey.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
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

        private void vStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If NetManager.IsKey is false, the handler shows a toast and returns, so no job
                // starts and no setting is saved.
                if (!NetManager.IsKey)
                {
                    Toast.Show("未注册");
                    return;
                }
                // A parse failure or an exception from StartAuto lands in the catch before
                // UpdateValue runs. Settings are therefore saved only after a successful start,
                // and on failure the window stays open for another try.
                int minute = int.Parse(vMinute.Text);
                int gap = int.Parse(vGap.Text);
                TaskManager.Tasks[mFerment.Id].StirJob.StartAuto(minute,gap);
                ConfigData.UpdateValue("STIR_AUTO_MINUTE", minute);
                ConfigData.UpdateValue("STIR_AUTO_GAP", gap);
                this.Close();
            }
            catch (Exception ex)
            {
                Toast.Show("启动失败");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            changeP();
            var dict = Ferment4Data.ConfigData.GetByKeys(new List<string>() { "STIR_AUTO_MINUTE", "STIR_AUTO_GAP" });
            vMinute.Text = dict["STIR_AUTO_MINUTE"].ToString();
            vGap.Text = dict["STIR_AUTO_GAP"].ToString();
        }

        private void vMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Whole numbers only (place 0): minute takes 1 to 999, while gap below also allows 0.
            setKeyboard(sender as UIElement, 0, 1, 999);
        }

        private void vGap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0, 999);

        }
    }
}
