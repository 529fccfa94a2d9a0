using System.Windows;

namespace RaltaNia.Resources
{
    public partial class StylePopWindow
    {
        public StylePopWindow()
        {
        }

        /// <summary>
        /// 标题栏拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void titleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The sender is an element in the window template, so TemplatedParent is the styled
            // window. DragMove must run while the left button is down; it returns when the button
            // is released, so the event is marked handled before the Border below sees it.
            var win = (Window)((FrameworkElement)sender).TemplatedParent;
            win.DragMove();
            e.Handled = true;
        }

        /// <summary>
        /// Close按钮作用事件
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The close button sits inside the same window template, so its TemplatedParent is the
            // window to close.
            var win = (Window)((FrameworkElement)sender).TemplatedParent;
            win.Close();
        }

    }
}
