/*
 * Window asking for a Wi-Fi password. OK passes the text box contents to the OK callback, if one
 * is set, then closes. The close control closes without calling it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ferment4Data.Models;
using System.Windows.Threading;
using Ferment4Core;
using DmUI;
using Ferment4Device;

namespace Ferment4.Widgets
{
    /// <summary>
    /// Interaction logic for WifiPwd.xaml
    /// </summary>
    public partial class WifiPwd : Window
    {
        public Action<string>? OK;
        public WifiPwd()
        {
            InitializeComponent();
        }

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse event handled so it does not travel further once the window closes.
            e.Handled = true;
            this.Close();
        }

        private void vOK_Click(object sender, RoutedEventArgs e)
        {
            OK?.Invoke(vText.Text);
            this.Close();
        }
    }
}
