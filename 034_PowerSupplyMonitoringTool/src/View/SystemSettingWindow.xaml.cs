/*
 * Code-behind for a WPF window with no logic beyond loading its XAML layout.
 */
namespace Power_Supply_Monitoring_Tool.View
{
    public partial class SystemSettingWindow : System.Windows.Window
    {
        public SystemSettingWindow()
        {
            InitializeComponent();
        }
    }
}
