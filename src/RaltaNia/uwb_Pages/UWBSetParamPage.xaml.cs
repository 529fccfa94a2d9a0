/*
 * Shows the UWB field as a canvas with the configured map image behind it, and lets the user read
 * and set anchor positions, the work mode and IMU calibration. Replies land in DataManager. A 200
 * ms timer runs only while the page is loaded. On each tick it sends a position request and
 * compares each reply timestamp with the copy kept here, so only replies newer than the last one
 * shown update the boxes and markers. Each marker is a dot plus a label, placed by scaling cm to
 * canvas pixels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PelsaNoAssistant;
using RaltaNia.UserControls;
using RobotAssistant;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// The UWB map and settings. Positions come in cm and are scaled to the canvas by the field's
    /// real size (Realwidth, Realheight) from config.ini.
    /// </summary>
    public partial class UWBSetParamPage : Page
    {
        const string ConfigFile = "config.ini";
        DataManager m_data = DataManager.Instance;
        DispatcherTimer m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        /// <summary>
        /// These are the times of the last reply shown for each kind; OnTimer acts only when the
        /// matching DataManager time differs from one of these.
        /// </summary>
        DateTime m_modTime, m_anchTime, m_anchAckTime, m_modeAckTime, m_calibAckTime;
        /// <summary>
        /// The module marker is created on the first position reply and only moved after that, so
        /// there is one red marker for the module.
        /// </summary>
        Dot m_moduleDot;
        MyLabel m_moduleLabel;
        /// <summary>
        /// Holds the marker pair for each anchor id, with the dot at index 0 and the label at index
        /// 1. ShowAnchor replaces a pair and OnMapSizeChanged re-places them all.
        /// </summary>
        Dictionary<byte, MinimapObject[]> m_anchors = new Dictionary<byte, MinimapObject[]>();

        public UWBSetParamPage()
        {
            InitializeComponent();
            // The handler is attached once here, while Start and Stop follow Loaded and Unloaded,
            // so reloading the page adds no second handler.
            m_timer.Tick += OnTimer;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The config is re-read from the file on every load and stored in DataManager, where
            // Scale reads it; the size boxes are filled only when both sizes are positive.
            m_data.LocalCfgEntity = CFGParse.GetLocalConfig(ConfigFile);
            LocalConfigEntity cfg = m_data.LocalCfgEntity;
            if (cfg.Realwidth > 0 && cfg.Realheight > 0)
            {
                TxtRealWidth.Text = cfg.Realwidth.ToString();
                TxtRealHeight.Text = cfg.Realheight.ToString();
            }
            if (!string.IsNullOrEmpty(cfg.Mappath) && File.Exists(cfg.Mappath))
            {
                // GetFullPath turns a relative Mappath into an absolute one, since new Uri on a
                // bare relative path throws.
                MapCanvas.Background = new ImageBrush(new BitmapImage(new Uri(Path.GetFullPath(cfg.Mappath))));
            }
            // The current reply times are copied before the timer starts, so only replies that
            // arrive after loading update the page.
            m_modTime = m_data.modTime;
            m_anchTime = m_data.anchTime;
            m_anchAckTime = m_data.SetAnchAckTime;
            m_modeAckTime = m_data.SetWorkModeAckTime;
            m_calibAckTime = m_data.SetCalibAckTime;
            m_timer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Canvas pixels per cm along x and y.
        /// </summary>
        private Point Scale()
        {
            // Without a config or a positive real size, 1 px per cm is used. Example: an 800 px
            // wide canvas over a 4000 cm field gives 0.2 px/cm, so x = 1500 cm lands at 300 px.
            LocalConfigEntity cfg = m_data.LocalCfgEntity;
            if (cfg == null || cfg.Realwidth <= 0 || cfg.Realheight <= 0)
            {
                return new Point(1, 1);
            }
            return new Point(MapCanvas.ActualWidth / cfg.Realwidth, MapCanvas.ActualHeight / cfg.Realheight);
        }

        private void Place(MinimapObject dot, MinimapObject label, double x, double y)
        {
            Point scale = Scale();
            // The dot is centred on the point by subtracting half its size, and the label starts
            // one dot width to the right at the same y. Example: at scale 0.2, a 12 px dot at
            // (1500, 500) cm goes to (294, 94) and its label to (312, 100).
            dot.move(x * scale.X - dot.getWidth() / 2, y * scale.Y - dot.getHeight() / 2);
            label.move(x * scale.X + dot.getWidth(), y * scale.Y);
        }

        /// <summary>
        /// Polls the module's position and shows each new reply.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            // A request goes out on every tick, five a second, whether or not the last one was
            // answered; its reply is seen later through modTime.
            DeviceManager.Instance.GetUWBPosYaW(0);
            if (m_data.modTime != m_modTime)
            {
                m_modTime = m_data.modTime;
                if (m_moduleDot == null)
                {
                    m_moduleDot = new Dot(0, 0, 12, 12, Colors.Red);
                    m_moduleDot.add(MapCanvas, 2);
                    m_moduleLabel = new MyLabel(0, 0, 0, 0, 0, 0, Colors.Red, 12);
                    m_moduleLabel.add(MapCanvas, 2);
                }
                m_moduleLabel.setLabelText(m_data.modInfoX, m_data.modInfoY);
                m_moduleLabel.UWBPos.x = m_data.modInfoX;
                m_moduleLabel.UWBPos.y = m_data.modInfoY;
                Place(m_moduleDot, m_moduleLabel, m_data.modInfoX, m_data.modInfoY);
                TxtPosition.Text = string.Format("X:{0} Y:{1} 朝向:{2}°", m_data.modInfoX, m_data.modInfoY, m_data.modInfoYaw);
            }
            if (m_data.anchTime != m_anchTime)
            {
                m_anchTime = m_data.anchTime;
                ShowAnchor(m_data.anchId, m_data.anchX, m_data.anchY, m_data.anchZ);
            }
            // Each result box is cleared when its command is sent and filled here once the
            // matching ack time changes.
            if (m_data.SetAnchAckTime != m_anchAckTime)
            {
                m_anchAckTime = m_data.SetAnchAckTime;
                TxtAnchResult.Text = AckText(m_data.SetAnchAck);
            }
            if (m_data.SetWorkModeAckTime != m_modeAckTime)
            {
                m_modeAckTime = m_data.SetWorkModeAckTime;
                TxtModeResult.Text = AckText(m_data.SetWorkModeAck);
            }
            if (m_data.SetCalibAckTime != m_calibAckTime)
            {
                m_calibAckTime = m_data.SetCalibAckTime;
                TxtCalibResult.Text = AckText(m_data.SetCalibAck);
            }
        }

        private static string AckText(ushort ack)
        {
            // 0 reads as success; any other code is shown as a failure with its number, so 3 gives
            // 失败:3.
            return ack == 0 ? "成功" : string.Format("失败:{0}", ack);
        }

        private void ShowAnchor(byte id, short x, short y, short z)
        {
            TxtAnchId.Text = id.ToString();
            TxtAnchX.Text = x.ToString();
            TxtAnchY.Text = y.ToString();
            TxtAnchZ.Text = z.ToString();
            MinimapObject[] shown;
            // A later reply for the same id removes the old dot and label first, so each id keeps
            // a single marker pair.
            if (m_anchors.TryGetValue(id, out shown))
            {
                shown[0].remove(MapCanvas);
                shown[1].remove(MapCanvas);
            }
            var dot = new Dot(0, 0, 10, 10, Colors.Blue);
            var label = new MyLabel(id, x, y, 0, 0, 0, Colors.Blue, 12);
            dot.add(MapCanvas, 1);
            label.add(MapCanvas, 1);
            Place(dot, label, x, y);
            m_anchors[id] = new MinimapObject[] { dot, label };
        }

        private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This runs on resizes and, with null arguments, from OnBtnLoadMap; only anchors are
            // re-placed here, while the module marker moves on its next position reply.
            foreach (var pair in m_anchors)
            {
                var label = (MyLabel)pair.Value[1];
                Place(pair.Value[0], label, label.UWBPos.x, label.UWBPos.y);
            }
        }

        private bool ReadAnchor(out byte id, out short x, out short y, out short z)
        {
            // The outs are zeroed first because the short-circuit TryParse chain can leave y or z
            // unassigned; id is parsed only when InputCheck accepts it, and is 0 otherwise.
            x = y = z = 0;
            bool ok = InputCheck.Valid(TxtAnchId, new RangeValidationByte());
            id = ok ? byte.Parse(TxtAnchId.Text) : (byte)0;
            // The coordinates are checked even when the id was rejected; the result is false if
            // either check fails.
            if (!short.TryParse(TxtAnchX.Text, out x) || !short.TryParse(TxtAnchY.Text, out y) || !short.TryParse(TxtAnchZ.Text, out z))
            {
                MessageBox.Show("坐标范围为 -32768 到 32767 cm");
                ok = false;
            }
            return ok;
        }

        private void OnBtnGetAnch(object sender, RoutedEventArgs e)
        {
            if (InputCheck.Valid(TxtAnchId, new RangeValidationByte()))
            {
                DeviceManager.Instance.GetUWBAnchPos(byte.Parse(TxtAnchId.Text));
            }
        }

        private void OnBtnSetAnch(object sender, RoutedEventArgs e)
        {
            byte id;
            short x, y, z;
            if (ReadAnchor(out id, out x, out y, out z))
            {
                TxtAnchResult.Text = "";
                DeviceManager.Instance.SetUWBAnchPos(id, x, y, z);
                Shell.WriteLine(Shell.LogType.INFO, "设置基站{0}坐标:({1},{2},{3})", id, x, y, z);
            }
        }

        private void OnBtnSetMode(object sender, RoutedEventArgs e)
        {
            var b = new RangeValidationByte();
            // Using & instead of && runs both checks, so each box is validated even when the first
            // one fails.
            if (InputCheck.Valid(TxtMode, b) & InputCheck.Valid(TxtModeId, b))
            {
                TxtModeResult.Text = "";
                DeviceManager.Instance.SetUWBWorkMode(byte.Parse(TxtMode.Text), byte.Parse(TxtModeId.Text));
            }
        }

        private void OnBtnCalib(object sender, RoutedEventArgs e)
        {
            TxtCalibResult.Text = "";
            DeviceManager.Instance.SetImuCalib();
        }

        /// <summary>
        /// A new map is saved to config.ini together with the field's real size.
        /// </summary>
        private void OnBtnLoadMap(object sender, RoutedEventArgs e)
        {
            var rule = new RangeValidationUInt16();
            // As with the mode boxes, & validates both sizes before any picture dialog is opened.
            if (!(InputCheck.Valid(TxtRealWidth, rule) & InputCheck.Valid(TxtRealHeight, rule)))
            {
                return;
            }
            string path = DrawTool.loadPictures(MapCanvas, out _, out _);
            // With a null path nothing in the config is changed or saved.
            if (path == null)
            {
                return;
            }
            LocalConfigEntity cfg = m_data.LocalCfgEntity;
            cfg.Mappath = path;
            // The sizes are written into the shared config object before saving, so Scale uses
            // them at once.
            cfg.Realwidth = int.Parse(TxtRealWidth.Text);
            cfg.Realheight = int.Parse(TxtRealHeight.Text);
            CFGParse.SaveToFile(ConfigFile, cfg);
            // Re-places the anchors under the new scale.
            OnMapSizeChanged(null, null);
        }

        private void OnBtnSaveImage(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PNG|*.png", FileName = "uwb_map.png" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var encoder = new PngBitmapEncoder();
            // The canvas image is encoded as a single PNG frame, and File.Create then replaces any
            // file already at the chosen path.
            encoder.Frames.Add(BitmapFrame.Create(ControlToImage.ImageSave(MapCanvas, dialog.FileName)));
            using (var stream = File.Create(dialog.FileName))
            {
                encoder.Save(stream);
            }
            Shell.WriteLine(Shell.LogType.INFO, "地图已保存:{0}", dialog.FileName);
        }
    }
}
