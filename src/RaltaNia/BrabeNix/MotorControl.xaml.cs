/*
 * Hosts a frame that shows one motor page at a time. The constructor opens the device check page,
 * and the button handlers switch the frame to the parameter or update page, logging any navigation
 * exception at error level. A chosen language is applied to this control and to the page in the
 * frame, and the back handler posts an event to return to the device page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// MotorControl.xaml 的交互逻辑
    /// </summary>
    public partial class MotorControl : UserControl
    {
        public MotorControl()
        {
            InitializeComponent();
            // Called directly with a null sender and null args so that the check page is the first
            // page shown; the handler reads neither argument.
            OnbtnCheckDeviceID(null, null);
            ComboLan.SelectedIndex = 0;
        }

        private void OnbtnCheckDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/motor_Pages/MotorCheckPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.Level_Error, ex.Message);
            }
        }

        private void OnBtnSetDeviceParam(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/motor_Pages/MotorSetParamPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.Level_Error, ex.Message);
            }
        }

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/motor_Pages/MotorUpdatePage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.Level_Error, ex.Message);
            }
        }
        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Name of the selected ComboBoxItem is the language key passed to LanguageManager;
            // an empty Name changes nothing.
            string lang = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Name;
            if (!String.IsNullOrEmpty(lang))
            {
                LanguageManager.Instance.LanguageChange(lang, this);
                // The page inside the frame gets its own call, so it is translated along with this
                // control.
                LanguageManager.Instance.LanguageChange(lang, frame.Content);
            }
        }
        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            // The mouse handler only posts a BackToDevicePageEvent to the main-thread event center
            // and leaves the frame as it is.
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent() { });
        }
    }
}
