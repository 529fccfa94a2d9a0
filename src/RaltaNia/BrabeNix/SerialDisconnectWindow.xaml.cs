/*
 * Code-behind for a window shown when the serial link drops. After its first render it takes on
 * the caller's maximized state or the caller's position and size, so it covers the caller. Its
 * button posts a return-to-home event and writes a log line.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// SerialDisconnectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SerialDisconnectWindow
    {
        /// <summary>
        /// Must be set before the window renders, because OnContentRendered reads it with no null
        /// check.
        /// </summary>
        public Window ParentWindow;

        public SerialDisconnectWindow()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // A maximized parent is matched by maximizing. Otherwise the bounds are copied one by
            // one.
            if (ParentWindow.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.Left = ParentWindow.Left;
                this.Top = ParentWindow.Top;
                this.Height = ParentWindow.Height;
                this.Width = ParentWindow.Width;
            }
        }

        private void OnBtnBackToFirstpage(object sender, RoutedEventArgs e)
        {
            // Posting the event does not close this window itself.
            MainThreadEventCenter.Instance.PostEvent(new BackToHomeEvent());
            Shell.WriteLine("closed in the wind");
        }
    }
}
