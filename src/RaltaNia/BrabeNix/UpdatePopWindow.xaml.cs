/*
 * Shows the progress of an update in a pop-up. The progress value is shared through DataManager. A
 * handler on the dispatcher's thread message filter compares that value with a local copy on each
 * message. When the value changes, it redraws the version text, the bar and the percentage. At 100
 * it resets the shared value and closes itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindow
    {
        #region property

        private string m_version;
        /// <summary>
        /// Write-only. It is read only when progress changes, so it must be set before the first
        /// change for the version text to show.
        /// </summary>
        public string Version
        {
            set { m_version = value; }
        }

        private DataManager m_data = DataManager.Instance;
        /// <summary>
        /// Starts at 0, so the first shared value above 0 counts as a change and draws the bar.
        /// </summary>
        private int ProgressValue;
        #endregion property

        public UpdatePopWindow()
        {
            InitializeComponent();
            ComponentDispatcher.ThreadFilterMessage +=
                       new ThreadMessageEventHandler(update);
            Shell.WriteLine(Shell.LogType.INFO, "Init,ProgressValue:{0},m_data:{1}", ProgressValue, m_data.ProgressValue);
        }

        #region Evnet
        /// <summary>
        /// Runs for every message on this thread, so it does only a cheap comparison unless
        /// progress has moved. For example, shared 40 with local 0 copies 40 and shows "40%".
        /// </summary>
        void update(ref MSG msg, ref bool handled)
        {
            if (ProgressValue != m_data.ProgressValue)
            {
                textVersion.Text = "V" + m_version;
                ProgressValue = m_data.ProgressValue;
                UpdateProgressBar.Value = ProgressValue;
                UpdateTextBlock.Text = ProgressValue.ToString() + "%";

            }
            if (ProgressValue == 100)
            {
                Shell.WriteLine(Shell.LogType.INFO, "close pop window,ProgressValue:{0},m_data:{1}", ProgressValue, m_data.ProgressValue);
                // The shared value is reset to 0 so the next pop-up starts from zero and does not
                // close at once.
                m_data.ProgressValue = 0;
                OnBtnClose(null, null);
            }
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            // A new delegate still unsubscribes the handler, because delegates compare equal when
            // they have the same target and method.
            ComponentDispatcher.ThreadFilterMessage -=
                      new ThreadMessageEventHandler(update);
            Close();
        }
        #endregion Event
    }
}
