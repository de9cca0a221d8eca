using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View {
	/// <summary>
	/// DeratingWindowの相互作用ロジック
	/// </summary>
	public partial class DeratingWindow : UserControl {
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		public DeratingWindow() {
			// InitializeComponent builds the chart view from XAML, so it must come first in the
			// constructor before any element access.
			this.InitializeComponent();

		}
	}
}
