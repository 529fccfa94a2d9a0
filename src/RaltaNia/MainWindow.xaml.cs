using System;
using System.Windows;
using System.Windows.Threading;
using RaltaNia.BrabeNix;

namespace RaltaNia
{
    /// <summary>
    /// One content area: the logo page first, then the device page, and each device's control
    /// page as the events ask.
    /// </summary>
    public partial class MainWindow : Window
    {
        private SerialDisconnectWindow m_lostWindow;

        public MainWindow()
        {
            InitializeComponent();
            content.Content = new LogPage();

            MainThreadEventCenter.Instance.AddEvent<StepIntoContentPageEvent>(EventID.CMD_STEPINTO_CONTENTPAGE, OnStepIntoContentPage);
            MainThreadEventCenter.Instance.AddEvent<BackToDevicePageEvent>(EventID.CMD_BACKTODEVICEPAGE, ev => content.Content = new DevicesPage());
            MainThreadEventCenter.Instance.AddEvent<LostConnectEvent>(EventID.CMD_LOSTCONNECT, OnLostConnect);
            MainThreadEventCenter.Instance.AddEvent<BackToHomeEvent>(EventID.CMD_BACKTOHOME, OnBackToHome);

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                content.Content = new DevicesPage();
            };
            timer.Start();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SoftUpdateManager.Instance.CheckUpdate(this);
        }

        private void OnStepIntoContentPage(StepIntoContentPageEvent ev)
        {
            switch (ev.deviceName)
            {
                case "motor":
                    content.Content = new MotorControl();
                    break;
                case "uwb":
                    content.Content = new UWBControl();
                    break;
                case "referee":
                    content.Content = new RefereeSysControl();
                    break;
                default:
                    Shell.WriteLine(Shell.LogType.ERROR, "未知设备页面:{0}", ev.deviceName);
                    break;
            }
        }

        private void OnLostConnect(LostConnectEvent ev)
        {
            if (m_lostWindow != null)
            {
                return;
            }
            m_lostWindow = new SerialDisconnectWindow();
            m_lostWindow.ParentWindow = this;
            m_lostWindow.Owner = this;
            m_lostWindow.Show();
        }

        private void OnBackToHome(BackToHomeEvent ev)
        {
            if (m_lostWindow != null)
            {
                m_lostWindow.Close();
                m_lostWindow = null;
            }
            content.Content = new DevicesPage();
        }
    }
}
