/*
 * Code-behind for a XAML user control, hosted inside another window, that only loads its markup.
 */
namespace Power_Supply_Monitoring_Tool.View
{
    public partial class SimulationWindow : System.Windows.Controls.UserControl
    {
        public SimulationWindow()
        {
            InitializeComponent();
        }
    }
}
