using System.Windows;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindowSuccess.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindowSuccess
    {
        public UpdatePopWindowSuccess()
        {
            InitializeComponent();
        }

        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
