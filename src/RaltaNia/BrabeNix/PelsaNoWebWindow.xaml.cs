/*
 * Code-behind for a window whose frame loads a fixed web page when the window is built; a bad
 * address is logged as an error rather than stopping the window from opening.
 */
using System;
using System.Windows;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// PelsaNoWebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PelsaNoWebWindow
    {
        public PelsaNoWebWindow()
        {
            InitializeComponent();
            try
            {
                frame.Source = new Uri("http://community.example/portal.php");
            }
            catch (Exception ex)
            {
                // The stack trace is logged along with the message so that a failure while
                // building the window can be traced.
                Shell.WriteLine(Shell.LogType.ERROR, ex.Message + ex.StackTrace);
            }
            
        }
    }
}
