using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View {
	/// <summary>
	/// DownloadInfoWindowの相互作用ロジック
	/// </summary>
	public partial class DownloadInfoWindow : UserControl {

		/// <summary>
		/// 初期化処理
		/// </summary>
		public DownloadInfoWindow()	{
			// InitializeComponent builds the view from XAML and must precede any access to its
			// named elements.
			this.InitializeComponent();

		}
	}
}
