/*
 * Settings shell that swaps one sub-page at a time into vContent, creating a fresh page on every
 * button click. It opens on the parameters page with the communication, ferment and function
 * buttons collapsed; clicking the version text enough times reveals them.
 */
using System.Windows.Controls;

namespace Ferment4.Pages
{
    /// <summary>
    /// SettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPage : UserControl
    {
        public SettingPage()
        {
            InitializeComponent();
            vCom.Visibility = System.Windows.Visibility.Collapsed;
            vFerment.Visibility = System.Windows.Visibility.Collapsed;
            vFunc.Visibility = System.Windows.Visibility.Collapsed;
            // Parameters is the default page shown before any button is clicked.
            vContent.Child = new SettingParamsPage();
        }



        private void vCom_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new SettingComPage is built on each click, so its constructor reloads the list
            // every time.
            vContent.Child = new SettingComPage();
        }

        private void vFerment_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            vContent.Child = new SettingFermentPage();
        }


        /// <summary>
        /// Counts clicks on the version text; it is never reset, so once the hidden buttons appear
        /// they stay visible.
        /// </summary>
        int mNum = 0;
        private void vApp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            vContent.Child = new SettingAppPage();
        }

        private void vVersion_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mNum++;
            // The check is strictly greater than five, so the sixth click is the first to show the
            // buttons.
            if (mNum > 5)
            {
                vCom.Visibility = System.Windows.Visibility.Visible;
                vFerment.Visibility = System.Windows.Visibility.Visible;
                vFunc.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            vVersion.Text = "V4.2.3";
        }

        private void vParams_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            vContent.Child = new SettingParamsPage();
        }

        private void vFunc_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            vContent.Child = new SettingFuncPage();
        }
    }
}
