/*
 * Code-behind for the UWB device panel. It has a content frame that buttons switch between the
 * ID-check, parameter and update pages, and a language combo box. Building the panel opens the
 * ID-check page at once. The language choice sends a locale code to LanguageManager for both the
 * panel and the page the frame is showing. Back posts an event instead of navigating.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UWBControl.xaml 的交互逻辑
    /// </summary>
    public partial class UWBControl
    {
        public UWBControl()
        {
            InitializeComponent();
            // Navigation starts inside the constructor, right after InitializeComponent creates
            // the frame, so the ID-check page is the first page shown.
            OnbtnCheckDeviceID(null, null);
            // This picks the first item declared in XAML. The Loaded handler later replaces the
            // items and picks index 0 again.
            combLanguage.SelectedIndex = 0;
        }

        #region Event

        private void OnbtnCheckDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                // On failure only the message is logged and the frame stays as it was. The two
                // handlers below do the same.
                frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBCheckIDPage.xaml"), UriKind.Relative);
            }
            catch(Exception ex)
            {
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message);
            }
        }

        private void OnBtnSetDeviceParam(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBSetParamPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message);
            }
        }

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBUpdatePage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message);
            }
        }

        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent());
        }

        /// <summary>
        /// The code is Value and the display text is Name, so the list shows language names while
        /// selection gives the code.
        /// </summary>
        private void OnComboLanguageLoaded(object sender, RoutedEventArgs e)
        {
            var data = new List<CategoryInfo>();

            data.Add(new CategoryInfo() { Name = "中文", Value = "zh_CN" });
            data.Add(new CategoryInfo() { Name = "English", Value = "en_US" });
            data.Add(new CategoryInfo() { Name = "日本語の", Value = "ja_JA" });

            // ItemsSource may only be set on an empty Items collection.
            combLanguage.Items.Clear();
            combLanguage.ItemsSource = data;
            combLanguage.DisplayMemberPath = "Name";
            combLanguage.SelectedValuePath = "Value";
            combLanguage.SelectedIndex = 0;
        }

        private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
        {
            // The locale code (zh_CN, en_US, ja_JA) is a declared ComboBoxItem's Name or a loaded
            // CategoryInfo's Value; a cleared selection gives none.
            object item = ((ComboBox)sender).SelectedItem;
            string strItem = item is CategoryInfo info ? info.Value : (item as ComboBoxItem)?.Name;
            if (!string.IsNullOrEmpty(strItem))
            {
                LanguageManager.Instance.LanguageChange(strItem, this);
                // The hosted page is separate content, so it gets its own language call.
                LanguageManager.Instance.LanguageChange(strItem, frame.Content);
            }
        }
        #endregion Event
    }
}
