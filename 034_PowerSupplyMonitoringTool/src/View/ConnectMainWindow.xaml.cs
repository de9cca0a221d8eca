/*
 * Code-behind for a window; the constructor only loads its XAML content.
 */
using System.Windows;

namespace Power_Supply_Monitoring_Tool.View
{
    public partial class ConnectMainWindow : Window
    {
        public ConnectMainWindow()
        {
            InitializeComponent();
        }
    }
}
