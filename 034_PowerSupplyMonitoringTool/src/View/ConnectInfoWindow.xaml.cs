/*
 * Code-behind for a user control; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View
{
    public partial class ConnectInfoWindow : UserControl
    {
        public ConnectInfoWindow()
        {
            InitializeComponent();
        }
    }
}
