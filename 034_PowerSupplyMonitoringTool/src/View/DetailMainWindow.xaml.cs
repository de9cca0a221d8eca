using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View {
	/// <summary>
	/// DetailMainWindowの相互作用ロジック
	/// </summary>
	public partial class DetailMainWindow : UserControl {
		/// <summary>
		/// 初期化処理
		/// </summary>
		public DetailMainWindow() {
			// Loads the XAML layout; named controls are null until InitializeComponent has run.
			this.InitializeComponent();
		}
	}
}
