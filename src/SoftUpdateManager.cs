/*
 * Starts the external update.exe and tells it what to do. CheckUpdate prefers a local update.xml;
 * otherwise it asks the service in slot 8 for the app config, and OnAppConfigDownLoadedEvent
 * starts update.exe when the returned version differs from DataManager.AppVersion. In both paths,
 * PostMessage stores a switch and a packed version and starts a 400 ms DispatcherTimer. Its ticks
 * wait for the updater's main window and then post WM_DOWNLOAD_COMPLETED to it. UpdageManager
 * forwards firmware update and download requests to services and stores the results that return as
 * main-thread events in DataManager.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

public class SoftUpdateManager
{
    private static SoftUpdateManager m_instance;
    private DispatcherTimer m_timer;
    private Process m_Process;
    private int m_updateSwitch;
    private int m_IntAppversion;
    private Window m_Hwnd;

    /// <summary>
    /// The subscription is made here, so app-config replies are handled only once Instance has been
    /// read. The timer is created stopped, and only PostMessage starts it.
    /// </summary>
    private SoftUpdateManager()
    {
        MainThreadEventCenter.Instance.AddEvent(EventID.CMD_APPCONOFIG_DOWNLOADED,
                                                    new Action<AppConfigDownloadedEvent>(OnAppConfigDownLoadedEvent));

        m_timer = new DispatcherTimer();
        m_timer.Interval = TimeSpan.FromMilliseconds(400);
        m_timer.Tick += OnPostMessage;
    }

    private void OnPostMessage(object sender, EventArgs e)
    {
        m_timer.Start();

        // With no updater process, the timer stops at once, so a null result from Process.Start
        // ends the polling.
        if (m_Process == null)
        {
            m_timer.Stop();
            return;
        }

        // Until the updater shows a main window, the handle stays zero and the timer keeps ticking
        // every 400 ms. Once the handle appears, the timer is stopped and the message is posted a
        // single time.
        if (m_Process.MainWindowHandle != IntPtr.Zero)
        {
            m_timer.Stop();

            // wParam carries the switch (1 local, 2 server) and lParam the packed version.
            MessageHelper.PostMessage(m_Process.MainWindowHandle, MessageHelper.WM_DOWNLOAD_COMPLETED, m_updateSwitch, m_IntAppversion);

            // if update return 1
            if (1 == m_updateSwitch)
            {
                // Only the local path, switch 1, closes the window passed to CheckUpdate; after a
                // server-triggered start, switch 2, the window stays open.
                m_Hwnd.Close();
            }
        }
    }

    public static SoftUpdateManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new SoftUpdateManager();
            }

            return m_instance;
        }
    }

    private void OnAppConfigDownLoadedEvent(AppConfigDownloadedEvent obj)
    {
        string AppVersion = obj.ModuleVersion;
        if (AppVersion == null)
        {
            return;
        }

        // Any string difference starts the updater, an older server version included. Only an
        // exact match with DataManager.AppVersion skips it.
        if (AppVersion != DataManager.AppVersion)
        {
            Shell.WriteLine(Shell.Level_Warning, "当前APP版本:{0},发现新版本:{1}", DataManager.AppVersion, AppVersion);

            //开启升级进程
            m_Process = Process.Start("update.exe");

            // compute app version int (1.2.3.4 ~ 0x01020304)
            uint IntAppVersion = Utility.MakeLongVersionInt(AppVersion);
            // Process.Start can return null when no new process is started; in that case no
            // message is queued.
            if (m_Process != null)
            {
                // Switch 2 marks the server path. The uint version is cast to int, keeping its
                // bits in the default unchecked context, so values of 0x80000000 or more arrive
                // negative.
                PostMessage(2, (int)IntAppVersion);
            }
        }
    }

    /// <summary>
    /// Nothing is sent here. The values wait in fields until a timer tick finds the updater window,
    /// and a second call before then overwrites the first.
    /// </summary>
    public void PostMessage(int wparam, int lparam)
    {
        m_updateSwitch = wparam;
        m_IntAppversion = lparam;
        m_timer.Start();
    }

    /// <summary>
    /// True only when update.xml exists and XmlDeviceConfigParse.XmlParseLoaclUpdate accepts it;
    /// the &amp;&amp; skips parsing when the file is absent.
    /// </summary>
    private bool CheckUpdateFormLoacal()
    {
        // 如果本地存在update.xml 优先使用本地
        if (File.Exists("update.xml") && XmlDeviceConfigParse.XmlParseLoaclUpdate("update.xml"))
        {
            return true;
        }

        return false;
    }

    private void CheckVersionFormServer()
    {
        //Download from server update.xml
        AppConfigDownloadEvent downloadEvent = new AppConfigDownloadEvent(DataManager.AppID, "0.0.0.0");
        ServiceManager sev = ServiceManager.Instance;
        sev.m_svcArr[8].PostEvent(downloadEvent);
    }

    /// <summary>
    /// Without update.exe nothing happens, not even the server check. The window is stored first so
    /// OnPostMessage can close it, and a usable local update.xml takes precedence over the server.
    /// </summary>
    public void CheckUpdate(Window hwnd)
    {
        m_Hwnd = hwnd;
        if (!File.Exists("update.exe"))
        {
            return;
        }

        if (CheckUpdateFormLoacal())
        {
            Shell.WriteLine(Shell.Level_Warning, "开启本地升级进程");
            //开启升级进程
            m_Process = Process.Start("update.exe");
            // Local updates carry no version, so lParam is 0.
            PostMessage(1,0);
            return;
        }
        
        CheckVersionFormServer();
    }
}

/// <summary>
/// P/Invoke declarations for user32. PostMessage queues a message and returns without waiting,
/// while SendMessage waits until the target window has processed it.
/// </summary>
public class MessageHelper
{
    [DllImport("User32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("User32.dll", EntryPoint = "SendMessage")]
    public static extern int SendMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);

    [DllImport("User32.dll", EntryPoint = "PostMessage")]
    public static extern int PostMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);

    /// <summary>
    /// Posted to the updater by SoftUpdateManager.OnPostMessage.
    /// </summary>
    public const int WM_DOWNLOAD_COMPLETED = 0x00AA;
}

/// <summary>
/// The constructor fetches DataManager.Instance and subscribes three main-thread handlers, so
/// download and progress results are recorded only after Instance has first been read.
/// </summary>
public class UpdageManager
{
    private static UpdageManager m_instance = null;
    private static object lockObj = new object();
    private DataManager m_data;

    private UpdageManager()
    {
        m_data = DataManager.Instance;
        Init();
    }

    public static UpdageManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                lock (lockObj)
                {
                    if (m_instance == null)
                    {
                        m_instance = new UpdageManager();
                    }
                }
            }

            return m_instance;
        }
    }

    private void Init()
    {
        MainThreadEventCenter.Instance.AddEvent(EventID.CMD_UPDATE_ACK, new Action<DeviceUpdateAckEvent>(OnDeviceUpdateAck));
        MainThreadEventCenter.Instance.AddEvent(EventID.CMD_FIRMWARE_DOWNLOADED, new Action<FirmwareDownloadedEvent>(OnGetFirmware));
        MainThreadEventCenter.Instance.AddEvent(EventID.CMD_CONFIG_DOWNLOADED, new Action<ConfigDownloadedEvent>(OnGetConfig));
    }

    /// <summary>
    /// A null cache, meaning a failed download, is ignored. Otherwise the bytes go into DataManager
    /// before any file is written, so a write error is logged but the firmware stays in memory.
    /// </summary>
    private void OnGetFirmware(FirmwareDownloadedEvent obj)
    {            
        if (obj.FirmwareCache == null)
        {
            return;
        }

        m_data.BytesFirmware = obj.FirmwareCache;

        // 存储本地bin文件
        try
        {
            if (obj.LocalName == null)
            {
                // Without a local name, the file is firmware.bin.enc in the working directory,
                // overwritten each time. With the name m1, it is firmwares\m1.bin.enc.
                File.WriteAllBytes("firmware.bin.enc", obj.FirmwareCache);
            }
            else
            {
                string firmwarePath = @"firmwares";

                if (!Directory.Exists(firmwarePath))
                {
                    Directory.CreateDirectory(firmwarePath);
                    Shell.WriteLine(Shell.Level_Suc, string.Format("Folder {0} has been created",firmwarePath));
                }

                File.WriteAllBytes(@"firmwares\" + obj.LocalName + ".bin.enc", obj.FirmwareCache);
            }
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, ex.Message + ex.StackTrace);
        }

        return;
    }

    /// <summary>
    /// The config is stored even when it is null, and the timestamp records when it arrived.
    /// </summary>
    private void OnGetConfig(ConfigDownloadedEvent obj)
    {
        m_data.FirmwareConfigObj = obj.ProductCfgObj;
        m_data.FirmwareConfigObjExistTime = DateTime.Now;
        return;
    }

    private void OnDeviceUpdateAck(DeviceUpdateAckEvent obj)
    {
        // Progress is kept only for return code 0. The int cast truncates, so 57.9 becomes 57.
        if (obj.recode == 0)
        {
            m_data.ProgressValue = (int)obj.updateProgress;
        }
    }

    /// <summary>
    /// 升级前的请求
    /// </summary>
    /// <param name="deviceName"></param>
    public void UpdateDevice(string deviceName, string bin_path, robot_property_t robot, byte[] deviceId = null, byte receiverId = 0)
    {
        // Without a device id, the one stored in DataManager.DicDeviceIDs under deviceName is
        // used. Both branches post to slot 6, System_svc.UpdateSvc.
        if (deviceId == null)
        {
            DeviceUpdateReqEvent ev = new DeviceUpdateReqEvent(deviceName, bin_path, DataManager.Instance.DicDeviceIDs[deviceName], robot, receiverId);
            ServiceManager sev = ServiceManager.Instance;
            sev.m_svcArr[(int)System_svc.UpdateSvc].PostEvent(ev);
        }
        else
        {
            DeviceUpdateReqEvent ev = new DeviceUpdateReqEvent(deviceName, bin_path, deviceId, robot, receiverId);
            ServiceManager sev = ServiceManager.Instance;
            sev.m_svcArr[(int)System_svc.UpdateSvc].PostEvent(ev);
        }
    }

    public void GetProductConfig(string productid = null, string productversion = null)
    {
        // Both arguments must be given to be used; if either is missing, both come from
        // DataManager.ProductInfo. The null XML asks for a download rather than a parse.
        if (productid != null && productversion != null)
        {
            ConfigDownloadEvent downloadEvent = new ConfigDownloadEvent(productid, 
                                                                        productversion,
                                                                        null);
            ServiceManager sev = ServiceManager.Instance;
            sev.m_svcArr[8].PostEvent(downloadEvent);
        }
        else
        {
            ConfigDownloadEvent downloadEvent = new ConfigDownloadEvent(m_data.ProductInfo.ProductID,
                                                                       m_data.ProductInfo.ProductVersion,
                                                                       null);
            ServiceManager sev = ServiceManager.Instance;
            sev.m_svcArr[8].PostEvent(downloadEvent);
        }
    }

    /// <summary>
    /// Posts one firmware request for each module of the stored config, so GetProductConfig's
    /// result must already be in DataManager; a null config throws NullReferenceException.
    /// </summary>
    public void GetProductFirmware()
    {
        foreach (ModuleInfo moudle in m_data.FirmwareConfigObj.ListModules)
        {
            FirmwareDownloadEvent downloadEvent = new FirmwareDownloadEvent(m_data.FirmwareConfigObj.ProductVersion,
                                                                             m_data.FirmwareConfigObj.ProductID,
                                                                             moudle.ModuleVersion,
                                                                             moudle.ModuleID);
            ServiceManager sev = ServiceManager.Instance;
            sev.m_svcArr[8].PostEvent(downloadEvent);
        }
    }

    /// <summary>
    /// Sends a TestEvent to the update slot 6 and to the COM slot 5.
    /// </summary>
    public void test()
    {
        ServiceManager sev = ServiceManager.Instance;
        sev.m_svcArr[(int)System_svc.UpdateSvc].PostEvent(new TestEvent());
        sev.m_svcArr[ID.SERVICE.COM].PostEvent(new TestEvent());
    }
}
