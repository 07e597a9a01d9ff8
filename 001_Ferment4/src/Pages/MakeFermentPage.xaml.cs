/*
 * Edits the settings for a make-ferment run (water weight, mix minutes and auto-transport) and
 * warns when they exceed the chosen ferment's capacity. Defaults are read from the AUTO_MIX,
 * AUTO_WATER and AUTO_TRANSPORT config keys, and SaveHistory writes the current values back under
 * the same keys. Each keypad entry and each SetData call rebuilds a MakeFermentAuto from the
 * fields and recalculates it, which updates IsWeightOver and the tip. SetFerment must be called
 * first, because ChangeTip reads the ferment.
 */
using Ferment4Core;
using Ferment4Core.Auto;
using Ferment4Data;
using Ferment4Data.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DmUI;

namespace Ferment4.Pages
{
    /// <summary>
    /// Interaction logic for MakeFermentPage.xaml
    /// </summary>
    public partial class MakeFermentPage : UserControl
    {
        FermentModel? mFerment;
        public bool IsWeightOver { get; set; } = false;

        public MakeFermentPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// place sets the decimal places, and min and max bound the entry. finish becomes true only
        /// in the Ok handler, so closing the keypad any other way leaves the text and the tip
        /// unchanged.
        /// </summary>
        private void setKeyboard(UIElement control, int place, double min, double max)
        {

            var finish = false;
            DmUI.NumKey key = new DmUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());

            key.Ok += (s, w) =>
            {
                (control as TextBlock)!.Text = w.ToString();
                finish = true;
                key.Close();
            };
            // ShowDialog blocks until the keypad closes, so finish already reflects whether Ok
            // ran.
            key.ShowDialog();

            if (finish)
            {
                ChangeTip();
            }
        }

        public void SetFerment(FermentModel data)
        {
            this.mFerment = data;
        }

        public void SetData(MakeFermentAutoData data)
        {
            vWaterKg.Text = data.WaterKg.ToString();
            vMixMinute.Text = data.MixMinute.ToString();
            vIsTransport.IsChecked = data.AutoTransport;
            ChangeTip();

        }

        public void SetDataDefault()
        {
            var keys = new List<string>() { "AUTO_MIX", "AUTO_WATER", "AUTO_TRANSPORT" };
            var dic = Ferment4Data.ConfigData.GetByKeys(keys);
            // Each config value is parsed from its string form. A missing key or an unparsable
            // value throws here.
            var data = new MakeFermentAutoData()
            {
                MixMinute = int.Parse(dic["AUTO_MIX"].ToString()!),
                AutoTransport = bool.Parse(dic["AUTO_TRANSPORT"].ToString()!),
                WaterKg = double.Parse(dic["AUTO_WATER"].ToString()!)
            };
            this.SetData(data);
        }

        public MakeFermentAutoData GetData()
        {
            // The displayed text is parsed back, so it must be numeric. The keypad and SetData are
            // the paths that write it.
            return new MakeFermentAutoData()
            {
                WaterKg = double.Parse(vWaterKg.Text),
                MixMinute = double.Parse(vMixMinute.Text),
                AutoTransport = vIsTransport.IsChecked!.Value,
            };
        }

        public void ChangeTip()
        {
            // A fresh calculation object is made on each call. Its IsWeightOver result is also
            // copied to the page property for callers.
            var auto = new MakeFermentAuto() { Data = GetData() };
            auto.From = mFerment!;
            auto.Calc();
            this.IsWeightOver = auto.IsWeightOver;
            if (auto.IsWeightOver)
            {
                vTip.Text = $"超过容量{mFerment!.Volume}KG。";
            }
            else
            {
                vTip.Text = string.Empty;
            }
        }

        public void SaveHistory()
        {
            // Saved so that the next SetDataDefault starts from these values.
            ConfigData.UpdateValue("AUTO_TRANSPORT", vIsTransport.IsChecked);
            ConfigData.UpdateValue("AUTO_MIX", vMixMinute.Text);
            ConfigData.UpdateValue("AUTO_WATER", vWaterKg.Text);
        }

        private void vMixMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mix minutes: whole numbers from 0 to 999.
            setKeyboard(sender as UIElement, 0, 0, 999);
        }

        private void vWaterKg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Water: whole kilograms from 1 to 9999.
            setKeyboard(sender as UIElement, 0, 1 , 9999);
        }
    }
}
