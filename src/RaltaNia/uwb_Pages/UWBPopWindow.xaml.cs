/*
 * Takes an anchor id and a z height from the user, pairs them with the x and y of the label
 * position held in DataManager, and sends that anchor position to the device.
 */
using System.Windows;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// Sets an anchor at the position of the label that was double-clicked
    /// (DataManager.Instance.UwbPosInLable).
    /// </summary>
    public partial class UWBPopWindow
    {
        private UWBLableData m_pos = DataManager.Instance.UwbPosInLable;

        public UWBPopWindow()
        {
            InitializeComponent();
            TxtX.Text = m_pos.x.ToString();
            TxtY.Text = m_pos.y.ToString();
        }

        private void OnBtnSet(object sender, RoutedEventArgs e)
        {
            byte id;
            short z;
            // Both boxes must parse, the id as 0 to 255 and z as a short; otherwise a message is
            // shown and nothing is sent.
            if (!byte.TryParse(TxtId.Text, out id) || !short.TryParse(TxtZ.Text, out z))
            {
                MessageBox.Show("请输入正确的基站ID和Z坐标");
                return;
            }
            m_pos.BstClickId = id;
            m_pos.z = z;
            DeviceManager.Instance.SetUWBAnchPos(id, (short)m_pos.x, (short)m_pos.y, z);
            Shell.WriteLine(Shell.LogType.INFO, "设置基站{0}坐标:({1},{2},{3})", id, m_pos.x, m_pos.y, z);
            Close();
        }
    }
}
