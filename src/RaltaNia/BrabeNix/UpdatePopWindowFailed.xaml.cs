using System.Windows;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindowFailed.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindowFailed
    {
        public UpdatePopWindowFailed()
        {
            InitializeComponent();
        }

        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
