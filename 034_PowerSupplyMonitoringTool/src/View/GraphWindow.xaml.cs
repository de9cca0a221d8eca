/*
 * Backs a WPF user control with no behaviour of its own beyond building its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Power_Supply_Monitoring_Tool.View
{
	/// <summary>
	/// GraphWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class GraphWindow : UserControl
	{
		public GraphWindow()
		{
			this.InitializeComponent();
		}
	}
}
