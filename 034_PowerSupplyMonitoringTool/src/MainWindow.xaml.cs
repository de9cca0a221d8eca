/*
 * Code-behind for the application's main WPF window, whose constructor does nothing but load the
 * XAML layout.
 */
using Power_Supply_Monitoring_Tool.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace Power_Supply_Monitoring_Tool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Generated from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
