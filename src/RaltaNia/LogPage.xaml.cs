/*
 * Page whose constructor posts TellCurrentDeviceEvent with no device to the main-thread service
 * and logs that the page was created.
 */
using System.Windows.Controls;

namespace RaltaNia
{
    /// <summary>
    /// LogPage.xaml 的交互逻辑
    /// </summary>
    public partial class LogPage : UserControl
    {
        public string PageName = "LogoPage";
        public LogPage()
        {
            InitializeComponent();
            ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent(null));
            Shell.WriteLine("logopage");
        }
    }
}
