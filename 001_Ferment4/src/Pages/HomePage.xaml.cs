/*
 * Builds one card per ferment record when the page loads, then refreshes every card five times a
 * second with a UI-thread timer until the page unloads. Loaded creates and starts the timer,
 * Unloaded stops it, and each tick runs updateView over the cards panel.
 */
using Ferment4.Cards;
using Ferment4Data.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Ferment4.Pages
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every child of the panel is cast to FermentCard, so the panel is expected to hold only
        /// cards. An exception from one card ends this pass for the rest, and the next tick tries
        /// again.
        /// </summary>
        private void updateView()
        {
            try
            {
                foreach (FermentCard item in vCards.Children)
                {

                    item.UpdateView();
                }
            }
            catch (Exception ex)
            {

                
            }
        }
        DispatcherTimer? mTimer;

    

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var fermentList = Ferment4Data.FermentData.GetList();
                foreach (Ferment4Data.Models.FermentModel item in fermentList)
                {
                    FermentCard card = new FermentCard();
                    // The data is set before the first UpdateView so the card shows values at once
                    // instead of waiting for the first tick.
                    card.SetData(item);
                    this.vCards.Children.Add(card);
                    card.UpdateView();
                }

                // DispatcherTimer ticks on the UI thread, so updateView can touch controls
                // directly. 200 ms gives five refreshes per second.
                mTimer = new DispatcherTimer();
                mTimer.Interval = TimeSpan.FromMilliseconds(200);
                mTimer.Tick += (w, t) => {
                    updateView();
                };
                mTimer.Start();

            }
            catch (Exception ex)
            {
                // If loading fails partway, cards already added stay on the page, and the timer
                // may not have been started.
                DmUI.Toast.Show("加载失败");
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // mTimer is still null when Loaded failed before creating it.
                if (this.mTimer != null)
                {
                    this.mTimer.Stop();
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
