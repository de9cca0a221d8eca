using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View {
	/// <summary>
	/// DownloadSupplyWindowの相互作用ロジック
	/// </summary>
	public partial class DownloadSupplyWindow : UserControl	{
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		public DownloadSupplyWindow()	{
			// Loads the markup-defined view; without this call the control renders empty and named
			// fields stay null.
			this.InitializeComponent();

		}
	}
}
