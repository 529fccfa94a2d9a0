/*
 * Shows one module as a card with its type, id, loader and app versions, an update progress bar
 * and a status line, all bound in code to a GroupBoxItem that raises change notifications.
 * SetModuleItems fills the item, keeps the shared update queue and calls UpdateFormCfg, which
 * compares the app version with the downloaded firmware config and, on a mismatch, enables the
 * update button and picks the firmware file path. The update button toggles between entering and
 * leaving that queue, and ClickUpdate starts the transfer. Progress and result events, subscribed
 * while the control is loaded, move the bar, set the status and error state, dequeue, and arm a
 * two-second timer that asks the mainboard for this module's info again.
 */
using RaltaNia.RefereeSys_Pages;
using PelsaNoAssistant;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RaltaNia.UserControls
{
    /// <summary>
    /// GroupBoxControl.xaml 的交互逻辑
    /// </summary>
    public partial class GroupBoxControl : UserControl
    {


        /// <summary>
        /// Binding source for the card. Each setter stores the value and raises PropertyChanged
        /// with a name that must equal a path used by the bindings built in the GroupBoxControl
        /// constructor, or the bound element won't refresh. DeviceId, Reserved and robot are plain
        /// fields carried along for the update and set calls.
        /// </summary>
        public class GroupBoxItem : INotifyPropertyChanged
        {
            private String Module_type;
            public byte module_type = 0;
            private byte Id = 0;
            private int Value = 0;
            private UInt32 Loader_version = 0;
            private UInt32 App_version = 0;
            public byte[] DeviceId;
            public UInt32 Reserved;
            private int BkState = 0;

            public robot_property_t robot;
            public event PropertyChangedEventHandler PropertyChanged;
            public GroupBoxItem()
            {

            }
            public UInt32 LoaderVersion
            {
                get { return Loader_version; }
                set
                {
                    this.Loader_version = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("LoaderVersion"));
                    }
                }
            }

            public UInt32 AppVersion
            {
                get { return this.App_version; }
                set
                {
                    this.App_version = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("AppVersion"));
                    }
                }
            }

            public String ModuleType
            {
                get { return this.Module_type; }
                set
                {
                    this.Module_type = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ModuleType"));
                    }
                }
            }

            public byte ModuleId
            {
                get { return this.Id; }
                set
                {
                    this.Id = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ModuleId"));
                    }
                }
            }

            public int ProgressValue
            {
                get { return this.Value; }
                set
                {
                    this.Value = value;
                    if (PropertyChanged != null)
                    {

                        PropertyChanged(this, new PropertyChangedEventArgs("ProgressValue"));
                    }
                }
            }

            /// <summary>
            /// Holds a BackgroudState value as an int; BkConverter turns 0, 1 and 2 into the card
            /// background.
            /// </summary>
            public int BKGroudState
            {
                get { return this.BkState; }
                set
                {
                    this.BkState = value;
                    if (PropertyChanged != null)
                    {

                        PropertyChanged(this, new PropertyChangedEventArgs("BKGroudState"));
                    }
                }
            }

            public enum BackgroudState : int
            {
                Nomal = 0,
                PrepareUpdate,
                Updating,
            }
        }
        public class States
        {
            /// <summary>
            /// Mirrors the BackgroudState values under other names, so MSG_NORMAL is 0, MSG_QUEUEUP
            /// 1 and MSG_PROCEEDING 2.
            /// </summary>
            public enum BackGroundColor
            {
                MSG_NORMAL = GroupBoxItem.BackgroudState.Nomal,
                MSG_QUEUEUP = GroupBoxItem.BackgroudState.PrepareUpdate,
                MSG_PROCEEDING = GroupBoxItem.BackgroudState.Updating,
            }
        }
        public enum InfoLevel
        {
            Normal = 0,
            Success,
            Failed,
            Warning,
        }
        private int isError = 0;
        /// <summary>
        /// True for any stored code other than ErrorCode.OK; OnUpdateEndAckEvent sets the code
        /// after each update result.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (this.isError == (int)ErrorCode.OK)
                {
                    return false;
                }
                return true;
            }
        }
        public GroupBoxItem m_ModuleItem = new GroupBoxItem();
        /// <summary>
        /// True while this card is queued or updating; OnBtnUpdate reads it to choose between
        /// entering the queue and cancelling.
        /// </summary>
        private bool bBtnUpdateFlag = false;
        private RaltaNia.RefereeSys_Pages.CUpdateQueue UpdateQue;

        /// <summary>
        /// One-shot delay: OnUpdateEndAckEvent starts it, and OnTimer stops it on the first tick
        /// two seconds later.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Starts as the folder name; UpdateFormCfg replaces it with a file path only when the
        /// config lists a different app version for this module.
        /// </summary>
        private string m_LocalFirmwPath = "firmwares/";
        public GroupBoxControl()
        {
            InitializeComponent();

            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += OnTimer;

            /**binding element form ModuleItem **/
            System.Windows.Data.Binding bind_type = new System.Windows.Data.Binding("ModuleType");
            System.Windows.Data.Binding bind_id = new System.Windows.Data.Binding("ModuleId");
            System.Windows.Data.Binding bind_loader = new System.Windows.Data.Binding("LoaderVersion");
            System.Windows.Data.Binding bind_App = new System.Windows.Data.Binding("AppVersion");
            System.Windows.Data.Binding bind_progress = new System.Windows.Data.Binding("ProgressValue");
            System.Windows.Data.Binding bind_bkground = new System.Windows.Data.Binding("BKGroudState");

            // All six bindings use this one GroupBoxItem instance as their source, so assigning a
            // new object to m_ModuleItem after construction would leave the text blocks bound to
            // the old one.
            bind_type.Source = m_ModuleItem;
            bind_id.Source = m_ModuleItem;
            bind_loader.Source = m_ModuleItem;
            bind_App.Source = m_ModuleItem;
            bind_progress.Source = m_ModuleItem;

            // Both versions are stored as UInt32 and shown as the strings
            // Utility.MakeLongVersionStr builds.
            bind_loader.Converter = new VersionConverter();
            bind_App.Converter = new VersionConverter();
            bind_bkground.Source = m_ModuleItem;
            bind_bkground.Converter = new BkConverter();


            TxtType.SetBinding(TextBlock.TextProperty, bind_type);
            TxtId.SetBinding(TextBlock.TextProperty, bind_id);
            TxtLoader.SetBinding(TextBlock.TextProperty, bind_loader);
            TxtApp.SetBinding(TextBlock.TextProperty, bind_App);
            progressUpdate.SetBinding(ProgressBar.ValueProperty, bind_progress);
            groupBox.SetBinding(GroupBox.BackgroundProperty, bind_bkground);
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // Stopped first so that the module query runs once for each Start.
            timer.Stop();
            module_property_t module;
            // ModuleType holds the display name, so it is mapped back to the type key before the
            // query.
            module.type = DeviceKeys.Dic_DeviceKeyToType[m_ModuleItem.ModuleType];
            module.id = m_ModuleItem.ModuleId;
            DeviceManager.Instance.CheckRefereeModuleInfo("mainboard", module);
        }

        public void ClickUpdate()
        {
            // Shows the bar and an orange-red status, then hands the device name, firmware path,
            // robot, device id and module id to UpdageManager.
            progressUpdate.Visibility = Visibility.Visible;
            TxtInfoShow(InfoLevel.Warning, "正在升级");
            string devicename = DeviceKeys.GetKeyTypeName(DeviceKeys.Dic_DeviceKeyToType[m_ModuleItem.ModuleType], m_ModuleItem.ModuleId);
            UpdageManager.Instance.UpdateDevice(devicename, m_LocalFirmwPath, m_ModuleItem.robot, m_ModuleItem.DeviceId, m_ModuleItem.ModuleId);
        }

        public void ClickCancleUpdate()
        {
            progressUpdate.Visibility = Visibility.Hidden;
            // Cancellation is posted as an UpdateCancleEvent to the update service in m_svcArr,
            // indexed by System_svc.UpdateSvc. The bar is hidden at once, without waiting for a
            // reply.
            ServiceManager.Instance.m_svcArr[(int)System_svc.UpdateSvc].PostEvent(new UpdateCancleEvent());
        }

        public void OnBtnUpdate(object sender, RoutedEventArgs e)
        {
            if (!bBtnUpdateFlag)
            {
                BtnUpdateEnter();
            }
            else
            {
                BtnUpdateCancle();
            }
        }
        public void BtnUpdateEnter()
        {
            // Until UpdateFormCfg sets a file path, m_LocalFirmwPath names the folder, and
            // File.Exists is false for a folder. In that case the card reports a failed download
            // and stays out of the queue.
            if (!File.Exists(m_LocalFirmwPath))
            {
                buttonUpdate.Content = "升级";
                TxtInfoShow(InfoLevel.Failed, "固件下载失败");
                return;
            }
            bBtnUpdateFlag = true;
            buttonUpdate.Content = "取消";
            TxtInfoShow(InfoLevel.Warning, "等待升级");
            // UpdateQue comes from SetModuleItems, which must run before this button is used.
            UpdateQue.EnterQueue(this);
        }
        public void BtnUpdateCancle()
        {
            // Removes this card from the shared queue and restores the button label; the status is
            // shown in green.
            bBtnUpdateFlag = false;
            UpdateQue.Remove(this);
            buttonUpdate.Content = "升级";
            TxtInfoShow(InfoLevel.Success, "升级取消");
        }

        private void OnBtnSet(object sender, RoutedEventArgs e)
        {
            // Packs the module's type key, id, versions, device id and robot into a ModuleItem,
            // then posts navigation to the MotorSet page with it.
            ModuleItem item = new ModuleItem(DeviceKeys.Dic_DeviceKeyToType[m_ModuleItem.ModuleType], m_ModuleItem.ModuleId, m_ModuleItem.LoaderVersion, m_ModuleItem.AppVersion, m_ModuleItem.DeviceId, m_ModuleItem.robot);
            MainThreadEventCenter.Instance.PostEvent(new NavigatePageEvent(Currentpage.MotorSet, item));
        }

        public void SetModuleItems(byte type, byte id, UInt32 loadversion, UInt32 appversion, robot_property_t robo, byte[] devicedid, RaltaNia.RefereeSys_Pages.CUpdateQueue updateque, UInt32 reserved = 0)
        {
            // ModuleType stores the name from GetKeyTypeName(type, id). Other methods map this
            // name back through Dic_DeviceKeyToType and match update events against it.
            m_ModuleItem.ModuleType = DeviceKeys.GetKeyTypeName(type, id);
            m_ModuleItem.ModuleId = id;
            m_ModuleItem.LoaderVersion = loadversion;
            m_ModuleItem.AppVersion = appversion;
            m_ModuleItem.DeviceId = devicedid;
            m_ModuleItem.Reserved = reserved;
            m_ModuleItem.robot = robo;
            UpdateQue = updateque;
            // Only a card named RFID shows the set button. Nothing here hides the button again, so
            // a card refilled with another module keeps it visible.
            if (m_ModuleItem.ModuleType == "RFID")
            {
                buttonSet.Visibility = Visibility.Visible;
            }
            // Run last, because it compares against the ModuleType and AppVersion just set.
            UpdateFormCfg();
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded and removed on Unloaded, so progress and results reach the card
            // only while it is loaded.
            MainThreadEventCenter.Instance.AddEvent<DeviceUpdateAckEvent>(MainThreadEventId.OnData, OnUpdateDataAckEvent);
            MainThreadEventCenter.Instance.AddEvent<DeviceUpdateRESEvent>(MainThreadEventId.OnUpdateDevice, OnUpdateEndAckEvent);
        }

        private void OnUpdateEndAckEvent(DeviceUpdateRESEvent obj)
        {
            // Events carry the name and id of the updated module. A card reacts only when both
            // equal its own, so several cards can listen at once.
            if (obj.ModuleName == m_ModuleItem.ModuleType && obj.ModuleId == m_ModuleItem.ModuleId)
            {
                // A Result of 0 means success: the update button is disabled and the code set to
                // OK. Any other value marks the card as failed.
                if(obj.Result == 0)
                {
                    TxtInfoShow(InfoLevel.Success, "升级成功");
                    buttonUpdate.IsEnabled = false;
                    this.isError = (int)ErrorCode.OK;
                }
                else
                {
                    TxtInfoShow(InfoLevel.Failed, String.Format("升级失败"));
                    this.isError = (int)ErrorCode.ERROR_FAILED;
                }
                // Both outcomes reset the toggle and label, hide the bar, call Dequeue on the
                // shared queue, and start the timer that re-reads this module's info two seconds
                // later.
                this.bBtnUpdateFlag = false;
                buttonUpdate.Content = "升级";
                progressUpdate.Visibility = Visibility.Hidden;
                this.UpdateQue.Dequeue();
                timer.Start();
            }
        }

        private void TxtInfoShow(InfoLevel level, string str)
        {
            // Normal sets no brush, Success green, Failed red and Warning orange-red; the text is
            // set for every level.
            if (level == InfoLevel.Normal)
            {
                TxtInfo.Foreground = null;
            }
            else if (level == InfoLevel.Success)
            {
                TxtInfo.Foreground = Brushes.Green;
            }
            else if (level == InfoLevel.Failed)
            {
                TxtInfo.Foreground = Brushes.Red;
            }
            else if (level == InfoLevel.Warning)
            {
                TxtInfo.Foreground = Brushes.OrangeRed;
            }
            TxtInfo.Text = str;
        }

        private void OnUpdateDataAckEvent(DeviceUpdateAckEvent obj)
        {
            if (obj.ModuleName == m_ModuleItem.ModuleType && obj.ModuleId == m_ModuleItem.ModuleId)
            {
                // The bar takes the control's own Visibility, so a hidden card doesn't show its
                // bar when progress arrives.
                if (progressUpdate.Visibility != this.Visibility)
                {
                    progressUpdate.Visibility = this.Visibility;
                }
                // Cast to int before it reaches the bound progress bar.
                m_ModuleItem.ProgressValue = (int)obj.updateProgress;
            }
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(MainThreadEventId.OnData, OnUpdateDataAckEvent);
            MainThreadEventCenter.Instance.RemoveDelEvent(MainThreadEventId.OnUpdateDevice, OnUpdateEndAckEvent);
        }

        public void UpdateFormCfg()
        {
            // With no downloaded firmware config the method returns, leaving the button and status
            // as they are.
            var cfg = DataManager.Instance.FirmwareConfigObj;
            
            if (cfg == null)
            {
                return;
            }

            foreach (var m in cfg.ListModules)
            {
                // Names are compared case-insensitively; entries for other modules are skipped.
                if (m.ModuleName.ToLower() != this.m_ModuleItem.ModuleType.ToLower()) continue;
                {

                    // Versions are compared as strings made by Utility.MakeLongVersionStr, so any
                    // difference, older or newer, enables the update.
                    if (m.ModuleVersion != Utility.MakeLongVersionStr(this.m_ModuleItem.AppVersion))
                    {
                        this.buttonUpdate.IsEnabled = true;
                        m_LocalFirmwPath = "firmwares/" + $"{m.ModuleID}_{m.ModuleVersion}.bin.enc";
                    }
                    else
                    {
                        this.TxtInfoShow(InfoLevel.Success, "正常");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the BKGroudState int into the card background: 0 gives no brush, 1 a partly
    /// transparent gold, 2 light green, and any other value no brush. The cast requires a boxed
    /// int.
    /// </summary>
    public class BkConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            int state = (int)value;
            SolidColorBrush brush = null;
            if (state == 0)
            {
                brush = null;
            }
            else if (state == 1)
            {
                // An alpha of 200 out of 255 lets part of what lies behind show through the gold.
                brush = new SolidColorBrush(Color.FromArgb(200, 255, 215, 0));
            }
            else if (state == 2)
            {
                brush = Brushes.LightGreen;
            }
            return brush;
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

    }

    /// <summary>
    /// Shows a UInt32 version as the string Utility.MakeLongVersionStr builds; the unboxing cast
    /// requires the bound value to be a UInt32.
    /// </summary>
    public class VersionConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return Utility.MakeLongVersionStr((UInt32)value);

        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

    }
}
