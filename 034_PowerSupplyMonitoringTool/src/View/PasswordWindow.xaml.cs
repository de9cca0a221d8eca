/*
 * Code-behind for a top-level WPF window rather than an embedded user control; it only loads its
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Power_Supply_Monitoring_Tool.ViewModel;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.View
{
    /// <summary>
    /// PasswordWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public PasswordWindow()
        {
            // Creates the window's content from its compiled XAML markup.
            InitializeComponent();
        }
    }
}
