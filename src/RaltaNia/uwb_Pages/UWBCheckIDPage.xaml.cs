using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// Device info of the UWB module, as MotorCheckPage shows it for the motor.
    /// </summary>
    public partial class UWBCheckIDPage
    {
        private ObservableCollection<ListViewItem> ListInfo = new ObservableCollection<ListViewItem>();
        DateTime CheckTime;
        DataManager m_data = DataManager.Instance;

        public UWBCheckIDPage()
        {
            this.Loaded += OnPageLoaded;
            InitializeComponent();
        }

        private void update(ref MSG msg, ref bool handled)
        {
            if (m_data.CheckTime == CheckTime)
            {
                return;
            }
            CheckTime = m_data.CheckTime;
            ListViewItem deviceInfoItem = new ListViewItem();
            deviceInfoItem.BorderThickness = new Thickness(0);
            deviceInfoItem.Height = 50;
            deviceInfoItem.Background = Brushes.White;
            deviceInfoItem.Content = new DeviceInfo(
                    CheckTime.ToString("HH:mm:ss"),
                    "check version..",
                    Utility.MakeLongVersionStr(m_data.Loader_version),
                    Utility.MakeLongVersionStr(m_data.App_version),
                    Utility.hex2string(m_data.Cpu_id, 4),
                    "UWB",
                    m_data.UWBID.ToString());
            ListInfo.Clear();
            ListInfo.Add(deviceInfoItem);
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            deviceIistView.ItemsSource = ListInfo;
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
        }

        private void OnbtnCheck(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.CheckAllDeviceInfo(DataDef.DeviceName.UWB);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
        }
    }
}
