/*
 * Shows the UWB product's firmware state in a one-row list and starts its updates. On creation the
 * page subscribes to update results and firmware config events, then asks UpdageManager for the
 * product config. When the config arrives, the first listed module version is compared with the
 * product's app version; a mismatch adds an update row and starts a background firmware download.
 * Updates run either from a .bin or .enc file found in the working folder or from the downloaded
 * firmware, each opening a modal progress window. A successful result turns the row into "Latest
 * version" and re-reads all uwb device info.
 */
using RaltaNia.BrabeNix;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// Plain holder of an id, a position and a yaw as 16-bit values.
    /// </summary>
    public class PosXYZ
    {
        public short id=new short();
        public short x = new short();
        public short y = new short();
        public short z = new short();
        public short yaw = new short();

        /// <summary>
        /// Arguments come as id, x, y, yaw, then an optional z that defaults to 0; this order
        /// differs from the field order.
        /// </summary>
        public PosXYZ(short _id, short _x, short _y, short _yaw, short _z = 0)
        {
            x = _x;
            y = _y;
            yaw = _yaw;
            z = _z;
            id = _id;
        } 
    }


    /// <summary>
    /// UWBUpdatePage.xaml 的交互逻辑
    /// </summary>
    public partial class UWBUpdatePage : Page
    {
        /// <summary>
        /// Version string of the first module in the last received config. It is shown in the
        /// progress window and written into the row after a successful update.
        /// </summary>
        private String LatestAppVersion;
        ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        DataManager m_data;
        public UWBUpdatePage()
        {
            m_data = DataManager.Instance;
            InitializeComponent();
            IistViewUpdateInfo.ItemsSource = m_deviceList;
            // Handlers are attached before the config request is made, since its result comes back
            // as a ConfigDownloadedEvent.
            MainThreadEventCenter.Instance.AddEvent<DeviceUpdateRESEvent>(MainThreadEventId.OnUpdateDevice, OnDeviceUpdateRESEvent);
            MainThreadEventCenter.Instance.AddEvent<ConfigDownloadedEvent>(MainThreadEventId.OnFirmwareCfgDn, OnGetFirmwareCfg);
            UpdageManager.Instance.GetProductConfig();
        }

        private void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            var cfg = obj.ProductCfgObj;
            // Stored even when null, so readers of FirmwareConfigObj, such as
            // GroupBoxControl.UpdateFormCfg, see the latest outcome.
            m_data.FirmwareConfigObj = obj.ProductCfgObj;
            if (cfg == null)
            {
                // A null config shows LabNet and adds no row.
                LabNet.Visibility = Visibility.Visible;
                return;
            }
            var ver = Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion);
            // Only the first module in the list is compared, so the list must not be empty here.
            LatestAppVersion = cfg.ListModules[0].ModuleVersion;
            if (cfg.ListModules[0].ModuleVersion != ver)
            {
                // Style index 1 selects the normal button style. BytesFirmware is cleared before
                // the download, so OnUpdateFromService shows its wait message while it stays null.
                m_deviceList.Add(new ListviewDeviceInfo(ver, cfg.EnforceTime, "Formal", 1));
                m_data.BytesFirmware = null;
                UpdageManager.Instance.GetProductFirmware();
            }
            else
            {
                // Style index 0 selects the UnEnabledWhiteButtonStyle button style.
                m_deviceList.Add(new ListviewDeviceInfo(cfg.ListModules[0].ModuleVersion, cfg.EnforceTime, "Latest version", 0));
            }

        }
        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            // Result 0 is success; the modal window blocks here until the user closes it.
            if (obj.Result == 0)
            {
                UpdatePopWindowSuccess win = new UpdatePopWindowSuccess();
                win.ShowDialog();
                var newitem = m_deviceList.Count < 1 ? null : m_deviceList[0];
                if (null == newitem)
                {
                    newitem = new ListviewDeviceInfo(Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion), DateTime.Now.ToString(), "Latest version", 0);
                    m_deviceList.Add(newitem);
                }
                else
                {
                    // ListviewDeviceInfo raises no change notifications, so the row is removed and
                    // added again to make the list show its new text and style.
                    m_deviceList.Clear();
                    newitem.All = "Latest version";
                    newitem.Version = this.LatestAppVersion;
                    newitem.StyleIndex = 0;
                    m_deviceList.Add(newitem);
                }
                // Asks DeviceManager to re-read all uwb device info after the update.
                DeviceManager.Instance.CheckAllDeviceInfo("uwb");
            }
            else
            {
                UpdatePopWindowFailed win = new UpdatePopWindowFailed();
                win.ShowDialog();
            }
        }

        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            m_data.ProgressValue = 0;

            // Takes the first file in the working folder whose path ends in .bin or .enc, in the
            // order Directory.GetFiles returns them; the suffix check is case-sensitive.
            string[] filePathLists = System.IO.Directory.GetFiles("./");
            string filepath = "";
            foreach (string path in filePathLists)
            {
                if (path.EndsWith(".bin") || path.EndsWith(".enc"))
                {
                    filepath = path;
                    break;
                }
            }
            if (filepath.Length <= 0)
            {
                MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
                return;
            }
            // Packs SubModuleType into the top three bits and SubModuleID into the low five. For
            // example, type 2 and id 3 give 0x40 | 3 = 67. Type bits above the third are dropped
            // by the byte cast.
            byte deviceid = (byte)((byte)(m_data.ProductInfo.SubModuleType << 5) | m_data.ProductInfo.SubModuleID);
            UpdageManager.Instance.UpdateDevice("uwb", filepath, m_data.Commom_Robot, null, deviceid);
            UpdatePopWindow win = new UpdatePopWindow();
           
                // A local file's version is unknown, so the window shows 0.0.0.0.
                win.Version = "0.0.0.0";
            Shell.WriteLine(Shell.Level_Warning, "open pop window");
            

            win.ShowDialog();
            Shell.WriteLine(Shell.Level_Warning, "ok");

        }

        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            // A non-null BytesFirmware is taken as the sign that firmware is available; the update
            // is then given the path firmware.bin.enc.
            if (m_data.BytesFirmware != null)
            {
                Shell.WriteLine(Shell.Level_Suc, "select update version is :{0}", LatestAppVersion);
                m_data.ProgressValue = 0;
                byte deviceid = (byte)((byte)(m_data.ProductInfo.SubModuleType << 5) | m_data.ProductInfo.SubModuleID);
                UpdageManager.Instance.UpdateDevice("uwb", "firmware.bin.enc", m_data.Commom_Robot, null, deviceid);
                UpdatePopWindow win = new UpdatePopWindow();
                {
                    win.Version = LatestAppVersion;
                }
                Shell.WriteLine(Shell.Level_Warning, "open pop window");
                win.ShowDialog();
            }
            else
            {
                MessageBox.Show("正在后台下载固件,请稍后重试");
            }
        }

        private void OnTest(object sender, RoutedEventArgs e)
        {
            UpdageManager.Instance.test();
            
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            // Calls RemoveEvent with only the event ids, not the handlers attached in the
            // constructor.
            MainThreadEventCenter.Instance.RemoveEvent(MainThreadEventId.OnUpdateDevice);
            MainThreadEventCenter.Instance.RemoveEvent(MainThreadEventId.OnFirmwareCfgDn);
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // The local-file update button is shown only when BTestFlag is set.
            if (m_data.BTestFlag)
            {
                BtnLocalUpdate.Visibility = Visibility.Visible;
            }
            else
            {
                BtnLocalUpdate.Visibility = Visibility.Collapsed;
            }
        }
    }



    /// <summary>
    /// Row model for the update list. Its properties are plain and raise no change notification;
    /// StyleIndex 0 or 1 selects the button style through BtnStyleConvert.
    /// </summary>
    public class ListviewDeviceInfo
    {
        private String _version;
        private String _updatetime;
        private String _all;
        private int _styleInex;
        public string All
        {
            get { return _all; }
            set { _all = value; }
        }

        public string Updatetime
        {
            get { return _updatetime; }
            set { _updatetime = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        public ListviewDeviceInfo(string version, string updatetime, string all, int styleindex)
        {
            _version = version;
            _updatetime = updatetime;
            _all = all;
            _styleInex = styleindex;
        }

        public int StyleIndex
        {
            get { return _styleInex; }
            set { _styleInex = value; }
        }
    }


    public class BtnStyleConvert : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Maps StyleIndex to a style from the main window's resources: 0 gives
        /// UnEnabledWhiteButtonStyle, 1 NormalButtonStyle, and any other value null. FindResource
        /// throws if a key is missing.
        /// </summary>
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            Shell.WriteLine("start convert");
            if ((int)value == 0)
            {
                return (Style)Application.Current.MainWindow.FindResource("UnEnabledWhiteButtonStyle");
            }
            else if ((int)value == 1)
            {
                return (Style)Application.Current.MainWindow.FindResource("NormalButtonStyle");
            }
               
            return null;
        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null instead of throwing, unlike the converters in GroupBoxControl.
            Shell.WriteLine("start convertback");
            return null;
        }

    }

}
