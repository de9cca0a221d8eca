/*
 * Code-behind for a WPF user control that adds no behavior beyond loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using Power_Supply_Monitoring_Tool.ViewModel;

namespace Power_Supply_Monitoring_Tool.View
{
    /// <summary>
    /// OperateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OperateWindow : UserControl
    {
        public OperateWindow()
        {
            // Builds the element tree from the XAML, so named elements exist only after it runs.
            InitializeComponent();
        }
    }
}
