namespace RaltaNia.Help_window
{
    /// <summary>
    /// 裁判系统升级页面的帮助窗口
    /// </summary>
    public partial class InstructionWind
    {
        public InstructionWind()
        {
            InitializeComponent();
        }
    }
}
