using RaltaNia.BrabeNix;
using RaltaNia.uwb_Pages;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.motor_Pages
{
    /// <summary>
    /// Firmware update of the motor, as UWBUpdatePage does it for the UWB module.
    /// </summary>
    public partial class MotorUpdatePage : Page
    {
        private string LatestAppVersion;
        ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        DataManager m_data = DataManager.Instance;

        public MotorUpdatePage()
        {
            InitializeComponent();
            IistViewUpdateInfo.ItemsSource = m_deviceList;
            MainThreadEventCenter.Instance.AddEvent<DeviceUpdateRESEvent>(MainThreadEventId.OnUpdateDevice, OnDeviceUpdateRESEvent);
            MainThreadEventCenter.Instance.AddEvent<ConfigDownloadedEvent>(MainThreadEventId.OnFirmwareCfgDn, OnGetFirmwareCfg);
            UpdageManager.Instance.GetProductConfig(DataManager.MotorProductID, DataManager.MotorProductVersion);
        }

        private void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            var cfg = obj.ProductCfgObj;
            m_data.FirmwareConfigObj = cfg;
            if (cfg == null || cfg.ListModules.Count == 0)
            {
                LabNet.Visibility = Visibility.Visible;
                return;
            }
            LatestAppVersion = cfg.ListModules[0].ModuleVersion;
            var ver = Utility.MakeLongVersionStr(m_data.App_version);
            if (LatestAppVersion != ver)
            {
                m_deviceList.Add(new ListviewDeviceInfo(LatestAppVersion, cfg.EnforceTime, "Formal", 1));
                m_data.BytesFirmware = null;
                UpdageManager.Instance.GetProductFirmware();
            }
            else
            {
                m_deviceList.Add(new ListviewDeviceInfo(ver, cfg.EnforceTime, "Latest version", 0));
            }
        }

        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            if (obj.Result == 0)
            {
                new UpdatePopWindowSuccess().ShowDialog();
                m_deviceList.Clear();
                m_deviceList.Add(new ListviewDeviceInfo(LatestAppVersion, DateTime.Now.ToString(), "Latest version", 0));
                DeviceManager.Instance.CheckAllDeviceInfo(DataDef.DeviceName.MOTOR);
            }
            else
            {
                new UpdatePopWindowFailed().ShowDialog();
            }
        }

        private void Update(string path, string version)
        {
            m_data.ProgressValue = 0;
            UpdageManager.Instance.UpdateDevice(DataDef.DeviceName.MOTOR, path, m_data.Commom_Robot);
            UpdatePopWindow win = new UpdatePopWindow();
            win.Version = version;
            Shell.WriteLine(Shell.Level_Warning, "open pop window");
            win.ShowDialog();
        }

        /// <summary>
        /// Debug mode: the first .bin or .enc file in the working directory.
        /// </summary>
        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string filepath = System.IO.Directory.GetFiles("./").FirstOrDefault(p => p.EndsWith(".bin") || p.EndsWith(".enc"));
            if (filepath == null)
            {
                MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
                return;
            }
            Update(filepath, "0.0.0.0");
        }

        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            if (m_data.BytesFirmware == null)
            {
                MessageBox.Show("正在后台下载固件,请稍后重试");
                return;
            }
            Shell.WriteLine(Shell.Level_Suc, "select update version is :{0}", LatestAppVersion);
            Update(DataManager.FirmwareName, LatestAppVersion);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(MainThreadEventId.OnUpdateDevice, new Action<DeviceUpdateRESEvent>(OnDeviceUpdateRESEvent));
            MainThreadEventCenter.Instance.RemoveDelEvent(MainThreadEventId.OnFirmwareCfgDn, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            BtnLocalUpdate.Visibility = m_data.BTestFlag ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
