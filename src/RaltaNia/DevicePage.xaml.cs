/*
 * Shows device tiles for motor, UWB and the mainboard, which is drawn as the referee tile, and
 * lights up those named in the legal-device lists of AskLegalPortsEvent and NotifyDevicePageEvent.
 * The page registers both handlers with MainThreadEventCenter when loaded and removes them when
 * unloaded. It posts its requests to the main-thread service through ServiceManager. Clicking a
 * tile posts StepIntoContentPageEvent to switch pages and TellCurrentDeviceEvent to name the
 * chosen device. The constructor sends TellCurrentDeviceEvent with null before any click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using RaltaNia.BrabeNix;

namespace RaltaNia
{
    /// <summary>
    /// DevicesPage.xaml 的交互逻辑
    /// </summary>
    public partial class DevicesPage : UserControl
    {
        /// <summary>
        /// Set by the first motor, UWB or referee click and never cleared in this class, so each
        /// page instance acts on only one of those clicks and ignores later ones, including double
        /// clicks. OnOtherClick does not check it.
        /// </summary>
        bool IsButtonClicked;
        public DevicesPage()
        {
            InitializeComponent();

            AppVersion.Content = "V1.0.0.20";

            ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent(null));

        }

        void OnNotifyDevicePageEvent(NotifyDevicePageEvent obj)
        {
            // NotifyDevicePageEvent carries the full set, so every tile is reset first: a device
            // missing from the list turns inactive, and a null list leaves every tile inactive.
            string[] strArr = obj.LegalDevices;

            SetAllDeviceTagInActive();

            if (strArr == null)
            {
                return;
            }
            for (int i = 0; i < strArr.Length; i++)
            {
                SetDeviceTagActive(strArr[i]);
            }
            
        }

        void OnAskLegalPortsEvent(AskLegalPortsEvent obj)
        {
            // Unlike the notify handler, this only adds, so tiles that are already active stay
            // active. LegalDevices must not be null here, because Length is read without a check.
            string[] strArr = obj.LegalDevices;

            for (int i = 0; i < strArr.Length; i++)
            {
                SetDeviceTagActive(strArr[i]);
            }
        }

        private void SetDeviceTagActive(string name)
        {
            // Names other than motor, uwb and mainboard match no case and change nothing. Matching
            // is case-sensitive, so Motor is ignored, and the mainboard name drives the referee
            // tile.
            switch (name)
            {
                case "motor":
                    // The active look is a slate-blue background (59, 94, 128), white text at full
                    // opacity and the hover icon. The inactive branch below reverses each of
                    // these.
                    back_motor.Background = new SolidColorBrush(Color.FromArgb(255, 59, 94, 128));
                    back_motor.IsEnabled = true;
                    TxtESC.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    TxtESC.Opacity = 1;
                    image_motor.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_esc_hover.png"));
                    break;
                case "uwb":
                    back_uwb.Background = new SolidColorBrush(Color.FromArgb(255, 59, 94, 128));
                    back_uwb.IsEnabled = true;
                    TxtUWB.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    TxtUWB.Opacity = 1;
                    image_uwb.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_uwb_hover.png"));
                    break;
                case "mainboard":
                    back_referee.Background = new SolidColorBrush(Color.FromArgb(255, 59, 94, 128));
                    back_referee.IsEnabled = true;
                    TxtReferee.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    TxtReferee.Opacity = 1;
                    image_referee.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_judge_hover.png"));
                    break;
            }
        }

        private void SetDeviceTagInActive(string name)
        {
            switch (name)
            {
                case "motor":
                    back_motor.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    back_motor.IsEnabled = false;
                    TxtESC.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    TxtESC.Opacity = 0.3;
                    image_motor.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_esc_disable.png"));
                    break;
                case "uwb":
                    back_uwb.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    back_uwb.IsEnabled = false;
                    TxtUWB.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    TxtUWB.Opacity = 0.3;
                    image_uwb.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_uwb_disable.png"));
                    break;
                case "mainboard":
                    back_referee.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    back_referee.IsEnabled = false;
                    TxtReferee.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    TxtReferee.Opacity = 0.3;
                    image_referee.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/images/ic_judge_disable.png"));
                    break;
            }
        }

        private void SetAllDeviceTagInActive()
        {
            SetDeviceTagInActive("motor");
            SetDeviceTagInActive("uwb");
            SetDeviceTagInActive("mainboard");
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        private void OnDTClick(object sender, MouseButtonEventArgs e)
        {
            if(!IsButtonClicked)
            {
                IsButtonClicked = true;
                // StepIntoContentPageEvent goes straight to MainThreadEventCenter, while
                // TellCurrentDeviceEvent goes to the main-thread service through ServiceManager.
                // DeviceManager is then asked to check the motor's device info.
                MainThreadEventCenter.Instance.PostEvent(new StepIntoContentPageEvent("motor"));
                ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent("motor"));
                DeviceManager.Instance.CheckAllDeviceInfo("motor");
            }
            
        }

        private void OnUWBClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsButtonClicked)
            {
                IsButtonClicked = true;
                MainThreadEventCenter.Instance.PostEvent(new StepIntoContentPageEvent("uwb"));
                ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent("uwb"));
                DeviceManager.Instance.CheckAllDeviceInfo("uwb");
            }
            
        }

        private void OnOtherClick(object sender, MouseButtonEventArgs e)
        {
            // This handler is not guarded by IsButtonClicked and names no device, so it can fire
            // repeatedly.
            MainThreadEventCenter.Instance.PostEvent(new StepIntoContentPageEvent("other"));
        }

        private void OnEmailButton(object sender, MouseButtonEventArgs e)
        {
            // Each click opens a new, separate window, and several can be open at once.
            PelsaNoWebWindow window = new PelsaNoWebWindow();
            window.Show();
        }

        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are removed by event type only, matching the two types registered in
            // OnPageLoaded.
            MainThreadEventCenter.Instance.RemoveEvent((int)EVENT_TYPE.ASK_LEGAL_PORT_EVT);
            MainThreadEventCenter.Instance.RemoveEvent((int)EVENT_TYPE.NOTIFY_DEVICE_PAGE_EVT);
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are registered before the AskLegalPortsEvent request is posted, so
            // they are already in place if the reply is dispatched through MainThreadEventCenter.
            MainThreadEventCenter.Instance.AddEvent((int)EVENT_TYPE.ASK_LEGAL_PORT_EVT, new Action<AskLegalPortsEvent>(OnAskLegalPortsEvent));
            MainThreadEventCenter.Instance.AddEvent((int)EVENT_TYPE.NOTIFY_DEVICE_PAGE_EVT, new Action<NotifyDevicePageEvent>(OnNotifyDevicePageEvent));

            ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new AskLegalPortsEvent(null));
        }

        private void OnRefereeClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsButtonClicked)
            {
                IsButtonClicked = true;
                // The page event says referee but the device told is mainboard, which matches the
                // tile name used in SetDeviceTagActive. Unlike the other tiles, no
                // CheckAllDeviceInfo call follows.
                MainThreadEventCenter.Instance.PostEvent(new StepIntoContentPageEvent("referee"));
                ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent("mainboard"));
            }
        }
    }
}
