/*
 * Code-behind for the referee device panel. A language combo box and a content frame work
 * together. When the panel loads, the frame opens the update page, and buttons switch it to the
 * update or settings page. Picking a language passes its locale code to LanguageManager for both
 * the panel and whatever page the frame now holds. The back button does not change anything here;
 * it posts an event for the main thread to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// RefereeSysControl.xaml 的交互逻辑
    /// </summary>
    public partial class RefereeSysControl
    {
        public RefereeSysControl()
        {
            InitializeComponent();
            // This selects the first item declared in XAML. OnComboLanguageLoaded later swaps
            // those items for CategoryInfo entries and selects index 0 again.
            combLanguage.SelectedIndex = 0;
        }

        /// <summary>
        /// The declared items are replaced by a bound list so that SelectedValue gives the locale
        /// code directly.
        /// </summary>
        private void OnComboLanguageLoaded(object sender, RoutedEventArgs e)
        {
            var data = new List<CategoryInfo>();

            // Value matches the ComboBoxItem names in the XAML. ItemsSource may only be set on an
            // empty Items collection, so the declared items are cleared first.
            data.Add(new CategoryInfo() { Name = "中文", Value = "zh_CN" });
            data.Add(new CategoryInfo() { Name = "English", Value = "en_US" });
            data.Add(new CategoryInfo() { Name = "日本語の", Value = "ja_JA" });

            combLanguage.Items.Clear();
            combLanguage.ItemsSource = data;
            combLanguage.DisplayMemberPath = "Name";
            combLanguage.SelectedValuePath = "Value";
            // Index 0 selects the Chinese entry, as the constructor does.
            combLanguage.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs for both kinds of item, so the same handler works before and after the Loaded swap.
        /// </summary>
        private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
        {
            object item = ((ComboBox)sender).SelectedItem;
            // Before the swap, a declared ComboBoxItem carries the code in its Name. After the
            // swap, a CategoryInfo carries it in its Value. A cleared selection gives null and is
            // skipped.
            string strItem = item is CategoryInfo info ? info.Value : (item as ComboBoxItem)?.Name;
            if (!string.IsNullOrEmpty(strItem))
            {
                LanguageManager.Instance.LanguageChange(strItem, this);
                // The frame's current page is translated on its own, because it is separate
                // content from this control.
                LanguageManager.Instance.LanguageChange(strItem, frame.Content);
            }
        }

        #region Event

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                // If navigation throws, only the message is logged and the frame keeps its current
                // page.
                frame.Navigate(new Uri("pack://application:,,,/refereeSys_Pages/RefereeUpdatePage.xaml"),UriKind.Relative);
            }
            catch(Exception ex)
            {
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Posts the event instead of navigating, so the handler for going back to the device page
        /// runs on the main thread.
        /// </summary>
        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent());
        }

        private void OnBtnSetDeviceParam(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/refereeSys_Pages/RefereeSetPage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Opens the update page on load. The null arguments are fine because the handler never
            // reads them.
            OnbtnUpdateDevice(null, null);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {

        }


        #endregion Event
    }
}
