/*
 * Shows the motor's versions and CPU ID from DataManager as a single list row. After loading,
 * update is attached to ComponentDispatcher.ThreadFilterMessage, so it runs on each thread
 * message. It rebuilds the row only when DataManager.CheckTime differs from the last value seen.
 * The check button asks the motor for its device info, which produces a new reading.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace RaltaNia.Pages
{
    /// <summary>
    /// MotorCheckPage.xaml 的交互逻辑
    /// </summary>
    public partial class MotorCheckPage
    {
        private ObservableCollection<ListViewItem> ListInfo = new ObservableCollection<ListViewItem>();
        DateTime CheckTime;
        byte[] Cpu_id;
        uint Loader_version;
        uint App_version;
        DataManager m_data;
        public MotorCheckPage()
        {
            this.Loaded += OnPageLoaded;
            InitializeComponent();
            m_data = DataManager.Instance;
        }

        /// <summary>
        /// A change in CheckTime is the only refresh trigger. The list is cleared before the new
        /// row is added, so it holds at most one row.
        /// </summary>
        private void update(ref MSG msg, ref bool handled)
        {
            if (m_data.CheckTime.CompareTo(CheckTime) != 0)
            {
                CheckTime = m_data.CheckTime;
                Loader_version = m_data.Loader_version;
                App_version = m_data.App_version;
                Cpu_id = m_data.Cpu_id;

                ListViewItem deviceInfoItem = new ListViewItem();
                deviceInfoItem.BorderThickness = new Thickness(0, 0, 0, 0);
                deviceInfoItem.Height = 50;
                deviceInfoItem.Background = Brushes.White;

                deviceInfoItem.Content = new DeviceInfo(
                        CheckTime.ToString("HH:mm:ss"), 
                        "check version..",
                        Utility.MakeLongVersionStr(Loader_version),
                        Utility.MakeLongVersionStr(App_version),
                        Utility.hex2string(Cpu_id, 4),
                        "ESC",
                        m_data.ProductInfo.SubModuleID.ToString());

                ListInfo.Clear();
                ListInfo.Add(deviceInfoItem);
            }

        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            deviceIistView.ItemsSource = ListInfo;

            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage +=
               new ThreadMessageEventHandler(update);
        }

        private void OnbtnCheck(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.CheckAllDeviceInfo("motor");
        }

        /// <summary>
        /// A new delegate for the same method and instance compares equal, so this removes the
        /// handler added on load.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage -=
               new ThreadMessageEventHandler(update);
        }
    }
}
