/*
 * Lets staff drive one controller, chosen by the Id of the model passed to SetData, through button
 * clicks. Each handler reads a channel number or count from a TextBlock filled by the NumKey
 * keypad, parses it as a ushort, and calls the controller's open, close, query or all-channel
 * method. While the window is loaded it subscribes to the controller's Log event and sets IsDebug,
 * appending each message to the rich text log, and unloading undoes both. SetData must run before
 * the window loads, or no logging is set up and every button's call throws and is discarded.
 */
using DmUI;
using System;
using System.Windows;
using System.Windows.Input;
using Ferment4Core;
using Ferment4Device;
using Ferment4Data;
using Ferment4;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;

namespace Ferment4.Widgets {
    public partial class DeviceZw : Window {
        /// <summary>
        /// Set only by SetData. Its Id picks the controller for every call, and while it is null
        /// each handler's exception is swallowed.
        /// </summary>
        private Ferment4Data.Models.ComModel mData;

        public DeviceZw() {
            InitializeComponent();
        }

        public void SetData(Ferment4Data.Models.ComModel data) {
            mData = data;
        }

        /// <summary>
        /// Shows the keypad modally with the given place and range, then writes the confirmed value
        /// as text into the control, which must be a TextBlock.
        /// </summary>
        private void setKeyboard(UIElement control, int place, double min, double max) {
            var key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            key.Ok += (s, w) => {
                (control as TextBlock).Text = w.ToString();
                key.Close();
            };
            key.ShowDialog();
        }

        private void vNum_Click(object sender, RoutedEventArgs e) {
            setKeyboard(vNum, 0, 1, 999);
        }

        private void vTotal_Click(object sender, RoutedEventArgs e) {
            setKeyboard(vTotal, 0, 1, 999);
        }

        /// <summary>
        /// Channel text that is not numeric or is outside the ushort range makes Parse throw; the
        /// exception is discarded, so nothing is sent.
        /// </summary>
        private void vOpen_Click(object sender, RoutedEventArgs e) {
            try {
                DeviceManager.GetZs(mData.Id).OpenNum(ushort.Parse(vNum.Text));
            } catch (Exception) { }
        }

        /// <summary>
        /// Handles the controller's Log event by prefixing a timestamp with milliseconds and a "|"
        /// separator; any exception while appending is dropped.
        /// </summary>
        private void DeviceMain_Log(string log) {
            try {
                vLog.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "|" + log + "\n");
            } catch (Exception) { }
        }

        private void vClearLog_Click(object sender, RoutedEventArgs e) {
            vLog.Document = new FlowDocument();
        }

        private void vClose_Click(object sender, RoutedEventArgs e) {
            try {
                DeviceManager.GetZs(mData.Id).CloseNum(ushort.Parse(vNum.Text));
            } catch (Exception) { }
        }

        private void vOrderOpen_Click(object sender, RoutedEventArgs e) {
            try {
                var total = ushort.Parse(vTotal.Text);
                // Channels are numbered from 1, so a total of 3 opens channels 1, 2 and 3. The
                // loop stops at the first OpenNum that returns false, and later channels are not
                // touched.
                for (ushort i = 0; i < total; i++) {
                    if (!DeviceManager.GetZs(mData.Id).OpenNum(i + 1)) {
                        break;
                    }
                }
            } catch (Exception) { }
        }

        private void vOrderClose_Click(object sender, RoutedEventArgs e) {
            try {
                var total = ushort.Parse(vTotal.Text);
                for (ushort i = 0; i < total; i++) {
                    if (!DeviceManager.GetZs(mData.Id).CloseNum(i + 1)) {
                        break;
                    }
                }
            } catch (Exception) { }
        }

        private void vAllOpen_Click(object sender, RoutedEventArgs e) {
            try {
                DeviceManager.GetZs(mData.Id).OpenAllNum();
            } catch (Exception) { }
        }

        private void vAllClose_Click(object sender, RoutedEventArgs e) {
            try {
                DeviceManager.GetZs(mData.Id).CloseAllNum();

            } catch (Exception) { }
        }

        /// <summary>
        /// Subscribes only when SetData ran first. Window_Unloaded removes the same handler and
        /// resets IsDebug.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (mData != null) {
                DeviceManager.GetZs(mData.Id).Log += DeviceMain_Log;
                DeviceManager.GetZs(mData.Id).IsDebug = true;
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            try {
                if (mData != null) {
                    DeviceManager.GetZs(mData.Id).Log -= DeviceMain_Log;
                    DeviceManager.GetZs(mData.Id).IsDebug = false;
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Keeps the newest log line in view.
        /// </summary>
        private void vLog_TextChanged(object sender, TextChangedEventArgs e) {
            vLog.ScrollToEnd();
        }

        private void vQuery_Click(object sender, RoutedEventArgs e) {
            try {
                // Turns the button green when QueryNum returns true and gray when it returns
                // false. A failed parse or call leaves the colour as it was.
                if (DeviceManager.GetZs(mData.Id).QueryNum(ushort.Parse(vNum.Text))) {
                    vQuery.Background = Brushes.Green;
                } else {
                    vQuery.Background = Brushes.Gray;
                }
            } catch (Exception) { }
        }

        private void vBack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Close();
        }
    }
}
