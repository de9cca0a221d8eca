/*
 * Code-behind for a WPF user control that only loads its XAML layout, so it must be placed inside
 * another element.
 */
using System.Windows;
using System.Windows.Controls;
using Power_Supply_Monitoring_Tool.ViewModel;

namespace Power_Supply_Monitoring_Tool.View
{
    /// <summary>
    /// SettingCompleteWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingCompleteWindow : UserControl
    {
        public SettingCompleteWindow()
        {
            // Loads the markup-defined content.
            InitializeComponent();
        }
    }
}
