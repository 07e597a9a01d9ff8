/*
 * Shows the tank list and, for the chosen tank, its bottom and volume values and its start and
 * stop steps for the selected kind of step. Loading fills the list and selects a row. That
 * selection sets mFerment, fills the fields and forces the step list to rebuild the cards.
 * Clicking a value opens a numeric keypad whose OK handler writes to both the display and
 * mFerment, then saves the tank at once.
 */
using DmUI;
using Ferement4.Widgets;
using Ferment4.Cards;
using Ferment4Core;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ferment4.Pages
{
    /// <summary>
    /// 参数设置
    /// </summary>
    public partial class SettingParamsPage : UserControl
    {
        /// <summary>
        /// Tanks as read at the last load; list row indexes map one-to-one onto this list.
        /// </summary>
        List<FermentModel> mFermentList = null;

        /// <summary>
        /// The tank being edited. It is the same object held in mFermentList, so keypad edits also
        /// change the list entry.
        /// </summary>
        FermentModel mFerment = null;

        public SettingParamsPage()
        {
            InitializeComponent();
        }

        void loadFerment()
        {
            mFermentList = FermentData.GetList();

            vFermentList.Items.Clear();

            // Keeps the previously edited tank selected across reloads by matching Id; falls back
            // to the first row when there is none or it no longer exists.
            int index = 0;

            for(int a = 0; a < mFermentList.Count; a++)
            {
                if (mFerment != null && mFerment.Id == mFermentList[a].Id)
                {
                    index = a;
                }
                vFermentList.Items.Add(mFermentList[a].No + "号");
            }
            // Setting the index raises SelectionChanged, which in turn fills in the tank's fields.
            vFermentList.SelectedIndex = index;
        }

        void changeFerment()
        {
            vFermentBottom.Text = mFerment.Bottom.ToString();
            vFermentVolume.Text = mFerment.Volume.ToString();
            // Passing through -1 makes SelectionChanged fire even when index 0 was already
            // selected, so the cards are rebuilt for the new tank.
            vFermentOpt.SelectedIndex = -1;
            vFermentOpt.SelectedIndex = 0;
        }

        void changeFermentOpt()
        {
            vFermentStart.Children.Clear();
            vFermentStop.Children.Clear();


            // Index 0 is water, 1 is reflux, and any other index is transport.
            List<FermentModel.Opt> list = null;
            if (vFermentOpt.SelectedIndex == 0)
            {
                list = mFerment.WaterOptList;
            }
            else if (vFermentOpt.SelectedIndex == 1)
            {
                list = mFerment.RefluxOptList;
            }
            else
            {
                list = mFerment.TransportOptList;
            }

            // Option 0 goes to the start panel and 1 to the stop panel; steps with any other
            // Option appear in neither.
            List<FermentModel.Opt> listStart = list.Where(t => t.Option == FermentData.OPTION_START).ToList();
            List<FermentModel.Opt> listStop = list.Where(t => t.Option == FermentData.OPTION_STOP).ToList();
            
            foreach(FermentModel.Opt o in listStart)
            {
                OptCard card = new OptCard();
                // Each card gets the tank and the whole list as well as its own step.
                card.SetData(mFerment, list, o);
                vFermentStart.Children.Add(card);
            }

            foreach (FermentModel.Opt o in listStop)
            {
                OptCard card = new OptCard();
                card.SetData(mFerment, list, o);
                vFermentStop.Children.Add(card);
            }
        }

        #region 键盘
        /// <summary>
        /// The keypad starts at 0 and is limited to min..max. The caller's place and bounds are
        /// passed through unchanged.
        /// </summary>
        void setKeyboard(UIElement control, int place, double min, double max)
        {
            NumKey key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            // The keypad is shown as a modal dialog, so the value is written and saved before
            // setKeyboard returns. Cancelling leaves everything unchanged.
            key.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                // Checks which TextBlock was clicked to decide which field of mFerment gets the
                // new value.
                if (control == vFermentBottom)
                {
                    mFerment.Bottom = w;
                    FermentData.ToEdit(mFerment);
                }
                else if (control == vFermentVolume)
                {
                    mFerment.Volume = w;
                    FermentData.ToEdit(mFerment);
                }
                key.Close();
            };
            key.ShowDialog();
        } 
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while loading is caught and ignored, so the page still opens.
            try
            {
                loadFerment();
            }
            catch(Exception)
            {

            }
        }

        private void vFermentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // -1 occurs while the list is cleared during a reload.
                if (vFermentList.SelectedIndex > -1)
                {
                    mFerment = mFermentList[vFermentList.SelectedIndex];
                    changeFerment();
                }
            }
            catch(Exception)
            {

            }
        }

        private void vFermentOpt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (vFermentOpt.SelectedIndex > -1)
                {
                    changeFermentOpt();
                }
            }
            catch(Exception)
            {

            }
        }

        private void vFermentBottom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Bottom accepts 0 to 999.
            setKeyboard(sender as UIElement, 0, 0, 999);
        }

        private void vFermentVolume_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Volume accepts 1 to 9999, so it can never be set to zero.
            setKeyboard(sender as UIElement, 0, 1, 9999);
        }
    }
}
