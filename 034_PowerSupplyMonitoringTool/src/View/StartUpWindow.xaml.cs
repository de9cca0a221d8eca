/*
 * Code-behind for a WPF window; everything it shows comes from its XAML markup.
 */
namespace Power_Supply_Monitoring_Tool.View
{
    public partial class StartUpWindow : System.Windows.Window
    {
        public StartUpWindow()
        {
            InitializeComponent();
        }
    }
}
