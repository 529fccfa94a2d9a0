/*
 * Starts the WPF application and connects its message loop to the event system. Main turns on
 * debug mode before the App exists, so the console and Shell output set up in OnStartup see the
 * flag. OnStartup sets up crash reporting, the console and the service threads, then hooks the
 * thread message filter so queued main-thread events run on the UI thread. OnExit releases the
 * console first, then closes the service threads.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;


namespace RaltaNia
{
    class MainApp
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Only a single argument equal to "-brirerel" enables debug mode. Any other arguments
            // leave it off.
            if (args.Length == 1 && args[0] == "-brirerel")              //假设输入参数是 -brirerel， 那么进入调试模式
            {
                DataManager.Instance.BTestFlag = true;
            }

            App app = new App();

            app.InitializeComponent();
            app.Run();
        }
    }

    public partial class App : Application
    {
        private delegate void OneArgDelegate(string arg);

        protected override void OnStartup(StartupEventArgs args)
        {
            base.OnStartup(args);

            DispatcherTimer t = new DispatcherTimer();
            t.Interval = TimeSpan.FromMilliseconds(30);
            t.Tick += Timer_Tick;
            t.Start();
            // This handler runs for each message the UI thread's loop sees, so
            // MainThreadEventCenter.Run is driven by that message traffic and not by the timer's
            // empty Tick handler.
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(ComponentDispatcher_ThreadFilterMessage);

            CrashReportManager.InitCrashReport();
            Shell.CreateConsole();
            Shell.WriteLine(Shell.Level_Suc, "start console success");

            MainThreadEventCenter mTEC = MainThreadEventCenter.Instance;
            ServiceManager sm = ServiceManager.Instance;
            sm.Init();            
            sm.Run();

            DataManager dataManager = DataManager.Instance;

            DeviceManager dm = DeviceManager.Instance;
            
        }
        
        //定时器！可以通过 timer_tick 实现自动刷新。
        private void Timer_Tick(object sender, EventArgs e)
        {
        }

        //消息泵
        private void ComponentDispatcher_ThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref Boolean handled)
        {
            MainThreadEventCenter.Instance.Run();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Shell.WriteLine(Shell.Level_Suc, "stop console success");
            Shell.ReleaseConsole();

            ServiceManager.Instance.CloseAllThread();
        }
        
    }
}
