using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.View {
	/// <summary>
	/// ConnectSupplyWindowの相互作用ロジック
	/// </summary>
	public partial class ConnectSupplyWindow : UserControl {
		
		/// <summary>
		/// 初期化処理
		/// </summary>
		public ConnectSupplyWindow() {
			// InitializeComponent loads the XAML markup and wires named elements; it must run
			// before any code touches those elements.
			this.InitializeComponent();
		}
	}
}
