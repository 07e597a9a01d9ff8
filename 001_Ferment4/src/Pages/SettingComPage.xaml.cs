/*
 * Lists communication entries from ComData.GetList(-1) as ComCard controls in vContent and
 * rebuilds that list after the add dialog closes or whenever a card raises Changed. While the page
 * is loaded, a one-second DispatcherTimer calls Update on every card in the panel, and Unloaded
 * stops that timer.
 */
using Ferement4.Widgets;
using Ferment4.Cards;
using Ferment4Data;
using Ferment4Data.Models;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ferment4.Pages
{
    /// <summary>
    /// SettingComPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingComPage : UserControl
    {
        DispatcherTimer mTimer;
        public SettingComPage()
        {
            InitializeComponent();
            loadData();
        }


        private void vAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ComSave view = new ComSave();
            view.SetData(new ComModel());
            // ShowDialog blocks until the dialog closes, so the reload below sees whatever the
            // dialog saved.
            view.ShowDialog();
            loadData();
        }

        private void loadData()
        {
            // Clearing first keeps a rebuild from stacking new cards on top of the old ones.
            vContent.Children.Clear();
            foreach (var item in ComData.GetList(-1)) {
                ComCard card = new ComCard();
                card.SetData(item);
                // A card's own change triggers a full reload, replacing that card and all others
                // with fresh instances.
                card.Changed += () => { 
                    loadData();
                };
                vContent.Children.Add(card);
            }

        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The timer is created on load rather than in the constructor, so ticks run only
            // between Loaded and Unloaded.
            mTimer = new DispatcherTimer();
            mTimer.Interval = new TimeSpan(0, 0, 0, 1);
            mTimer.Tick += (w, t) => {
                try
                {
                    foreach (var item in vContent.Children)
                    {
                        (item as ComCard).Update();
                    }
                }
                catch (Exception) { }
            };
            mTimer.Start();
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (mTimer != null) {
                mTimer.Stop();
            }

        }
    }
}
