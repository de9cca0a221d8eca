/*
 * Code-behind for a top-level WPF window whose constructor only builds its XAML-declared content.
 */
namespace Power_Supply_Monitoring_Tool.View
{
    public partial class SplushWindow : System.Windows.Window
    {
        public SplushWindow()
        {
            InitializeComponent();
        }
    }
}
