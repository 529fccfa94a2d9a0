/*
 * Shows the firmware modules reported by connected devices as GroupBoxControl tiles and upgrades
 * them one at a time. After loading, a 2.5-second check timer asks the devices for their info and
 * starts a one-shot 1-second collection timer. Module reports that arrive in that window fill
 * m_ItemCollection. The collection tick then compares them with the tiles in m_Modules and adds,
 * drops or refreshes tiles. While CUpdateQueue holds anything, polling and comparing pause and
 * incoming reports only refresh versions on existing tiles. In auto mode, every eligible tile is
 * queued every two seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using System.Windows.Threading;

using RaltaNia.UserControls;
using PelsaNoAssistant;
using RaltaNia.Help_window;
using System.Timers;

namespace RaltaNia.RefereeSys_Pages
{
    /// <summary>
    /// RefereeUpdatePage.xaml 的交互逻辑
    /// </summary>
    public partial class RefereeUpdatePage : Page
    {
        DataManager m_data = DataManager.Instance;
        /// <summary>
        /// Overlay frame for the settings page, created by a MotorSet navigation and removed by the
        /// RFID-page navigation.
        /// </summary>
        private Frame frame;
        /// <summary>
        /// The single open help window, or null when none is shown; the window's Closed handler
        /// resets it.
        /// </summary>
        private InstructionWind m_HelpWind = null;

        // 模块集合
        private Dictionary<string, Dictionary<byte, GroupBoxControl>> m_Modules 
            = new Dictionary<string, Dictionary<byte, GroupBoxControl>>();

        // 模块数据缓存 先获取完存入字典 后续填装数据到实例化的 m_Modules 以防多协议重复确认
        private Dictionary<string, Dictionary<byte, ModuleItem>> m_ItemCollection
            = new Dictionary<string, Dictionary<byte, ModuleItem>>();

        // 单进程升级队列
        public CUpdateQueue UpdateQueue = new CUpdateQueue();

        // 2.5秒刷新一次模块数增减情况
        private DispatcherTimer Timer_Check = new DispatcherTimer();
        // 模块增减时 根据收集的比对 
        private DispatcherTimer Timer_Collecton = new DispatcherTimer();
        // 每隔两秒自动升级一次可升级的模块
        private DispatcherTimer Timer_AutoUpdate = new DispatcherTimer();

        /// <summary>
        /// Only wires the timers; none of them runs until LoadedPage or the auto checkbox starts
        /// it. Timer_Collecton works as a one-shot: OnTimerCheck starts it and its own tick stops
        /// it first.
        /// </summary>
        public RefereeUpdatePage()
        {
            InitializeComponent();

            Timer_Check.Interval = TimeSpan.FromSeconds(2.5);
            Timer_Check.Tick += OnTimerCheck;
            Timer_Collecton.Interval = TimeSpan.FromSeconds(1.0);
            Timer_Collecton.Tick += OnTimerCollection;
            Timer_AutoUpdate.Interval = TimeSpan.FromSeconds(2.0);
            Timer_AutoUpdate.Tick += OnTimerAutoUpdate;
        }

        /// <summary>
        /// A tile qualifies when it is not already queued, its update button is enabled and it is
        /// not flagged as an error. For each such tile the update button handler is invoked as if
        /// clicked.
        /// </summary>
        private void OnTimerAutoUpdate(object sender, EventArgs e)
        {
            foreach (GroupBoxControl item in GridMudules.Children)
            {
                if (!UpdateQueue.m_queue.Contains(item)
                    && item.buttonUpdate.IsEnabled
                    && !item.IsError)
                {
                    item.OnBtnUpdate(null, null);
                }
            }
            Shell.WriteLine(Shell.Level_Suc, "Once Auto over");
        }

        /// <summary>
        /// Compares the tiles in m_Modules with the reports gathered in m_ItemCollection since the
        /// last check. If an upgrade was queued during the collection window, the gathered data is
        /// discarded and nothing changes.
        /// </summary>
        private void OnTimerCollection(object sender, EventArgs e)
        {
            Timer_Collecton.Stop();
            // 收集阶段还没处理完
            if (UpdateQueue.m_queue.Count > 0)
            {
                m_ItemCollection.Clear();
                return;
            }

            // Each module name gets one counter per module ID. Each shown tile adds -1 and each
            // report adds +1, so 0 means both exist, -1 only a tile and +1 only a report. IDs
            // index an eight-slot array, so they must be 0 to 7. Example: tiles for IDs 0 and 1
            // and reports for 1 and 2 give [-1, 0, 1, 0, ...], so tile 0 is dropped, tile 1 is
            // refreshed and tile 2 is created.
            Dictionary<string, int[]> dic = new Dictionary<string, int[]>();
            // 根据m_Modules填充 -1
            foreach (var item in m_Modules)
            {
                if (!dic.ContainsKey(item.Key))
                {
                    int[] newModules = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                    dic.Add(item.Key, newModules);
                }
                foreach (var moduleId in item.Value)
                {
                    dic[item.Key][moduleId.Key] = -1;
                }
            }
            // 根据m_ItemCollection填充 +1
            foreach (var item in m_ItemCollection)
            {
                if (!dic.ContainsKey(item.Key))
                {
                    int[] newModules = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                    dic.Add(item.Key, newModules);
                }

                // 加上
                foreach (var moduleId in item.Value)
                {
                    dic[item.Key][moduleId.Key]++;
                }
            }
            
            // 遍历 根据结果数据 消除本地储存数据
            foreach (var item in dic)
            {
                // Every name gets an entry so the lookups below can index it; names left without
                // tiles are removed again in the -1 branch.
                if (!m_Modules.ContainsKey(item.Key))
                {
                    m_Modules.Add(item.Key, new Dictionary<byte, GroupBoxControl>());
                }

                // ModuleId follows the array position, so it must advance on every path, including
                // the skip below.
                byte ModuleId = 0;
                foreach (int i in item.Value)
                {
                    if (i == 0)
                    {
                        // A zero with no tile means the ID was neither shown nor reported, so it
                        // is skipped. A zero with a tile implies a report exists, so the
                        // m_ItemCollection lookups below find it.
                        if(!m_Modules.ContainsKey(item.Key) || !m_Modules[item.Key].ContainsKey(ModuleId))
                        {
                            ModuleId++;
                            continue;
                        }
                        // Copies the reported loader and app versions onto the tile's item when
                        // they differ.
                        if(m_Modules[item.Key][ModuleId].m_ModuleItem.LoaderVersion
                            != m_ItemCollection[item.Key][ModuleId].Loader_version)
                        {
                            m_Modules[item.Key][ModuleId].m_ModuleItem.LoaderVersion
                            = m_ItemCollection[item.Key][ModuleId].Loader_version;
                        }
                        if(m_Modules[item.Key][ModuleId].m_ModuleItem.AppVersion
                            != m_ItemCollection[item.Key][ModuleId].App_version)
                        {
                            m_Modules[item.Key][ModuleId].m_ModuleItem.AppVersion
                            = m_ItemCollection[item.Key][ModuleId].App_version;
                        }
                    }
                    else if (i == -1)
                    {
                        // A tile with no report this round is taken out of the grid and the map.
                        // Its name is dropped once it has no tiles left.
                        GridMudules.Children.Remove(m_Modules[item.Key][ModuleId]);
                        m_Modules[item.Key].Remove(ModuleId);
                        if (m_Modules[item.Key].Count == 0)
                        {
                            m_Modules.Remove(item.Key);
                        }
                        // 删掉项目
                    }
                    else if (i == 1)
                    {
                        if (!m_Modules.ContainsKey(item.Key))
                        {
                            m_Modules.Add(item.Key, new Dictionary<byte, GroupBoxControl>());
                        }
                        // The factory already adds the new tile to GridMudules, so only the map
                        // entry is made here.
                        GroupBoxControl gb = GroupBoxFactory.Create(this.GridMudules, 0, 0,
                            m_ItemCollection[item.Key][ModuleId], UpdateQueue);
                        m_Modules[item.Key].Add(ModuleId, gb);
                    }
                    ModuleId++;
                }
            }

            // Shows the tile count after additions and removals.
            this.textModuleNumber.Text = GridMudules.Children.Count.ToString();
        }
        /// <summary>
        /// Clears the auto checkbox, with a log line, when the upgrade queue has run empty while
        /// auto mode is ticked.
        /// </summary>
        private void OnQueueEnd()
        {
            if (checkboxAuto.IsChecked == true)
            {
                Shell.WriteLine("升级队列为空，勾掉checkbox");
                checkboxAuto.IsChecked = false;
            }
        }

        /// <summary>
        /// Starts one polling round: asks the devices for their info and re-requests the firmware
        /// configuration while the network warning is shown. It then empties the previous snapshot
        /// and arms the one-second collection window. The whole round is skipped while an upgrade
        /// is queued or running.
        /// </summary>
        private void OnTimerCheck(object sender, EventArgs e)
        {
            if (UpdateQueue.m_queue.Count > 0)
            {
                return;
            }

            // 刷新所有模块的版本号和波特率
            DeviceManager.Instance.CheckAllDeviceInfo("mainboard");

            if (this.textNet.Visibility == Visibility.Visible)
            {
                UpdageManager.Instance.GetProductConfig(DataManager.RefereeProductID, DataManager.RefereeProductVersion);
            }
            
            // 清空
            m_ItemCollection.Clear();

            // 1秒后开启收集比对
            Timer_Collecton.Start();
        }

        /// <summary>
        /// Handlers registered here are removed in UnLoaded. OnTimerCheck is called directly, so
        /// the first round does not wait 2.5 seconds for the timer's first tick.
        /// </summary>
        private void LoadedPage(object sender, RoutedEventArgs e)
        {           
            // 数据         
            MainThreadEventCenter.Instance.AddEvent(EventID.CMD_MODULEITEM_OBJECT, OnQueryMuduleItemEvent);
            MainThreadEventCenter.Instance.AddEvent(EventID.CMD_CONFIG_DOWNLOADED, OnGetFirmwareCfg);
            MainThreadEventCenter.Instance.AddEvent(EventID.CMD_NAVIGATE_PAGE, OnNavigateEvent);

            // 获取固件配置
            UpdageManager.Instance.GetProductConfig(DataManager.RefereeProductID, DataManager.RefereeProductVersion);

            // 使用刷新定时器
            Timer_Check.Start();
            OnTimerCheck(null, null);
        }

        /// <summary>
        /// MotorSet lays a frame hosting RefereeSetPage for the chosen module over all three rows
        /// and columns of GridTotal at z-index 7. The RFID-page message removes that frame if one
        /// exists.
        /// </summary>
        private void OnNavigateEvent(NavigatePageEvent obj)
        {
            int PageIndex = obj.PageIndex;
            if (PageIndex == Currentpage.MotorSet)
            {
                frame = new Frame();
                RefereeSetPage setpage = new RefereeSetPage();
                setpage.RFIDModuleItem = obj.Moduleitem;
                frame.Navigate(setpage);
                Panel.SetZIndex(frame, 7);
                Grid.SetColumn(frame, 0);
                Grid.SetColumnSpan(frame, 3);
                Grid.SetRow(frame, 0);
                Grid.SetRowSpan(frame, 3);
                GridTotal.Children.Add(frame);
            }
            else if (PageIndex == (int)MsgNavigatePage.MsgNavigateToRfidPage)
            {
                if (frame == null)
                    return;

                GridTotal.Children.Remove(frame);
            }  
        }

        /// <summary>
        /// With no upgrade queued, each report is stored in the snapshot by module name and ID for
        /// OnTimerCollection to compare; a repeated report replaces the earlier one. During an
        /// upgrade the snapshot is skipped: reports only refresh versions on tiles already shown,
        /// and reports for modules without a tile are ignored.
        /// </summary>
        private void OnQueryMuduleItemEvent(ModuleItemObjectEvent obj)
        {
            string MouduleName = obj.ModuleName;
            ModuleItem item = obj.ModuleItem;

            if (UpdateQueue.m_queue.Count <= 0)
            {
                if (!m_ItemCollection.ContainsKey(MouduleName))
                {
                    Dictionary<byte, ModuleItem> dic = new Dictionary<byte, ModuleItem>();
                    dic.Add(item.ModuleId, item);
                    m_ItemCollection.Add(MouduleName, dic);
                }
                else
                {
                    if (m_ItemCollection[MouduleName].ContainsKey(item.ModuleId))
                    {
                        m_ItemCollection[MouduleName][item.ModuleId] = item;
                    }
                    else
                    {
                        m_ItemCollection[MouduleName].Add(item.ModuleId, item);
                    }
                }
            }
            else
            {
                if ((m_Modules.ContainsKey(MouduleName))
                    && (m_Modules[MouduleName].ContainsKey(item.ModuleId)))
                {
                    if (m_Modules[MouduleName][item.ModuleId].m_ModuleItem.LoaderVersion
                        != item.Loader_version)
                    {
                        m_Modules[MouduleName][item.ModuleId].m_ModuleItem.LoaderVersion
                        = item.Loader_version;
                    }
                    if (m_Modules[MouduleName][item.ModuleId].m_ModuleItem.AppVersion
                        != item.App_version)
                    {
                        m_Modules[MouduleName][item.ModuleId].m_ModuleItem.AppVersion
                        = item.App_version;
                    }
                    Shell.WriteLine(string.Format("升级阶段，{0} AppVersion更新完毕", MouduleName));
                }
            }

            // Mainboard reports also fill the header. The robot name is coloured red or blue by
            // its prefix and yellow otherwise, and the device ID is shown as hex.
            if(MouduleName == "mainboard")
            {
                var robotName = GetRobotName(item.Robot);
                TxtRobot.Text = robotName;
                if (robotName.StartsWith("Red"))
                {
                    TxtRobot.Foreground = Brushes.Red;
                }
                else if (robotName.StartsWith("Blue"))
                {
                    TxtRobot.Foreground = Brushes.Blue;
                }
                else
                {
                    TxtRobot.Foreground = Brushes.Yellow;
                }

                TxtDeviceId.Text = Utility.hex2string(item.DeviceId, 4);
            }
        }

        /// <summary>
        /// Undoes LoadedPage: removes the handlers, cancels the running upgrade, stops all three
        /// timers and closes the help window.
        /// </summary>
        private void UnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveEvent(EventID.CMD_MODULEITEM_OBJECT);
            MainThreadEventCenter.Instance.RemoveEvent(EventID.CMD_CONFIG_DOWNLOADED);
            MainThreadEventCenter.Instance.RemoveEvent(EventID.CMD_NAVIGATE_PAGE);

            // 关闭页面 清空队列
            if (UpdateQueue.m_queue.Count > 0)
            {
                // The head is the module actually upgrading, so it is taken before Clear and
                // cancelled afterwards.
                GroupBoxControl tempItem = UpdateQueue.m_queue.Peek();
                UpdateQueue.m_queue.Clear();
                tempItem.ClickCancleUpdate();
            }

            // 关闭计时器
            Timer_Check.Stop();
            Timer_Collecton.Stop();
            Timer_AutoUpdate.Stop();

            // 关闭帮助窗口
            if(m_HelpWind != null)
            {
                m_HelpWind.Close();
            }
        }

        /// <summary>
        /// Ignored during an upgrade. Removing every tile and emptying m_Modules makes the next
        /// collection pass count each reported module as new (+1) and rebuild its tile.
        /// </summary>
        private void OnBtnFresh(object sender, MouseButtonEventArgs e)
        {
            if (UpdateQueue.m_queue.Count > 0)
                return;

            GridMudules.Children.Clear();
            m_Modules.Clear();
            DeviceManager.Instance.CheckAllDeviceInfo("mainboard");

            if (this.textNet.Visibility == Visibility.Visible)
            {
                UpdageManager.Instance.GetProductConfig(DataManager.RefereeProductID, DataManager.RefereeProductVersion);
            }
        }

        /// <summary>
        /// Stores the downloaded configuration in DataManager even when it is null. Null shows the
        /// network warning, which makes OnTimerCheck and OnBtnFresh request the configuration
        /// again. Otherwise the warning is hidden, the firmware list is requested and each tile
        /// refreshes from the configuration.
        /// </summary>
        void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            ProductAndFirmwareInfo FirmwareObj = obj.ProductCfgObj;
            m_data.FirmwareConfigObj = obj.ProductCfgObj;

            if (null == FirmwareObj)
            {
                Shell.WriteLine(Shell.Level_Error, "网络连接异常");
                this.textNet.Visibility = Visibility.Visible;
            }
            else
            {
                this.textNet.Visibility = Visibility.Hidden;
                // 取回固件列表 通知GroupBoxControl类进行一次版本更新 并下载固件
                UpdageManager.Instance.GetProductFirmware();
                foreach(var item in GridMudules.Children)
                {
                    ((GroupBoxControl)item).UpdateFormCfg();
                }
            }
        }
        /// <summary>
        /// Maps robot type and ID to a label. For types 1 to 3, IDs 1 to 5 give Red1 to Red5, IDs 6
        /// to 10 give Blue1 to Blue5 (ID 7 gives Blue2), and other IDs give RobotN. Type 128 gives
        /// Red Base for ID 1, Blue Base for ID 2 and BaseN otherwise. Any other type gives
        /// UnknowRobot followed by the ID, e.g. UnknowRobot4.
        /// </summary>
        public string GetRobotName(robot_property_t robotProperty)
        {
            string str = "UnknowRobot";

            if(robotProperty.type == 1 || robotProperty.type == 2 || robotProperty.type == 3)
            {
                if (1 <= robotProperty.id && robotProperty.id <= 5)
                {
                    str = string.Format("Red{0}", robotProperty.id);
                }
                else if (6 <= robotProperty.id && robotProperty.id <= 10)
                {
                    str = string.Format("Blue{0}", robotProperty.id - 5);
                }
                else
                {
                    str = string.Format("Robot{0}", robotProperty.id);
                }

            }
            else if (robotProperty.type == 128)
            {
                if(robotProperty.id == 1)
                {
                    str = "Red Base";
                }
                else if (robotProperty.id == 2)
                {
                    str = "Blue Base";
                }
                else
                {
                    str = string.Format("Base{0}", robotProperty.id);
                }          
            }
            else
            {
                str = str + robotProperty.id;
            }

            return str;
        }
        /// <summary>
        /// The checkbox alone starts and stops the auto-upgrade timer.
        /// </summary>
        private void OnAutoCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (checkboxAuto.IsChecked == true)
            {
                Timer_AutoUpdate.Start();
            }
            else
            {
                Timer_AutoUpdate.Stop();
            }
        }

        /// <summary>
        /// Opens at most one help window; the Closed handler clears the field so a later click can
        /// open a new one.
        /// </summary>
        private void OnClickHelp(object sender, MouseButtonEventArgs e)
        {
            if (m_HelpWind == null)
            {
                m_HelpWind = new InstructionWind();
                m_HelpWind.Closed += (sed, ev) => m_HelpWind = null;
                m_HelpWind.Show();
            }
        }
    }

    // 单模块实例化工厂
    public class GroupBoxFactory
    {
        public GroupBoxFactory() { }
        
        // 在参数父容器中添加并返回一个新的模块控件
        public static GroupBoxControl Create(
            UniformGrid mygrid, int row, int col, ModuleItem item, CUpdateQueue queue)
        {
            // Configures the tile from the item and the shared queue, then appends it to the grid.
            // A UniformGrid places its children in the order they are added.
            GroupBoxControl gb = new GroupBoxControl();
            gb.SetModuleItems(item.ModuleType, item.ModuleId,
                item.Loader_version, item.App_version, item.Robot, item.DeviceId,queue, item.Reserved);
            
            mygrid.Children.Add(gb);

            return gb;
        }
    }

    // 升级队列
    public class CUpdateQueue
    {
        /// <summary>
        /// First-in, first-out list of tiles; the head is the one upgrading and the rest are marked
        /// as queued.
        /// </summary>
        public Queue<GroupBoxControl> m_queue;
        public Delegate del;

        public CUpdateQueue()
        {
            m_queue = new Queue<GroupBoxControl>();
        }
        /// <summary>
        /// Only an item entering an empty queue starts at once. Later items are marked as queued
        /// and started through Dequeue and UpdateQueue when the items ahead of them finish or are
        /// removed.
        /// </summary>
        public void EnterQueue(GroupBoxControl item)
        {
            m_queue.Enqueue(item);
            if(m_queue.Count <= 1)
            {
                item.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_PROCEEDING;
                item.ClickUpdate();
            }
            else // > 1
            {
                item.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_QUEUEUP;
            }
        }

        // 从队列删除任务 可能是队列首位 或者是中间
        public void Remove(GroupBoxControl item)
        {
            if (m_queue.Count == 0)
                return;

            // Removing the head cancels its running upgrade, and Dequeue then starts the next
            // item. An item further back is dropped by rebuilding the queue from a list without
            // it, which keeps the rest in order. An item not in the queue is ignored.
            if (m_queue.Peek() == item)
            {
                item.ClickCancleUpdate();
                item.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_NORMAL;
                this.Dequeue();
            }
            else
            {
                if (m_queue.Contains(item))
                {
                    List<GroupBoxControl> temp = new List<GroupBoxControl>(m_queue);
                    temp.Remove(item);
                    item.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_NORMAL;
                    m_queue = new Queue<GroupBoxControl>(temp);
                }
            }
        }

        /// <summary>
        /// Pops the head, sets its state back to normal and starts the new head, if any.
        /// </summary>
        public void Dequeue()
        {
            if (m_queue.Count <= 0)
                return;

            // 修改模块状态为正常
            var temp = m_queue.Dequeue();
            temp.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_NORMAL;
            UpdateQueue();
        }
        
        /// <summary>
        /// Starts the head's upgrade and marks it as proceeding; does nothing on an empty queue.
        /// </summary>
        public void UpdateQueue()
        {
            // 如果还有需要继续执行 激活第一元素
            if (m_queue.Count > 0)
            {
                GroupBoxControl item = m_queue.Peek();
                item.ClickUpdate();
                item.m_ModuleItem.BKGroudState = (int)GroupBoxControl.States.BackGroundColor.MSG_PROCEEDING;
            }
        }
    }
}
