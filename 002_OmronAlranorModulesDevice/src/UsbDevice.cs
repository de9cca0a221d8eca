///////////////////////////////////////////////////////////////////////////////
//
//	UsbDevice.cs
//
///////////////////////////////////////////////////////////////////////////////


namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// デバイス起動設定
	/// </summary>
	public enum DeviceState
	{
		/// <summary>
		/// 初期化中
		/// </summary>
		Initializing,
		/// <summary>
		/// 有効
		/// </summary>
		Enabled,
		/// <summary>
		/// 無効
		/// </summary>
		Disabled,

		// Names the PPP (011, 018) and Serial (012) parts use for the same states.
		Ok = Enabled,
		Enable = Enabled,
		Ready = Enabled,
		OffLine = Disabled,
		Disable = Disabled
	}

	/// <summary>
	/// USBデバイス インターフェース
	/// </summary>
	public interface IUsbDevice : IDevice
	{
		#region properties
		/// <summary>
		/// デバイス起動（有効/無効）状態
		/// </summary>
		DeviceState DeviceStatus { get; set; }

		/// <summary>
		/// COMポート
		/// </summary>
		string ComPort { get; }

		/// <summary>
		/// 対立デバイス情報
		/// </summary>
		IDevice[] Competitors { get; }
		#endregion

		#region methods
		/// <summary>
		/// ＵＳＢデバイスの製品情報を取得
		/// </summary>
		/// <returns>取得結果</returns>
		IProduct GetProduct();

		/// <summary>
		/// UserInitのクリア
		/// </summary>
		void ClearUserInit();
		#endregion
	}

	/// <summary>
	/// USBデバイス管理インターフェース
	/// </summary>
	public interface IUsbDeviceManager
	{
		#region properties
		/// <summary>
		/// クラス名称
		/// </summary>
		string Class { get; }

		/// <summary>
		/// デバイス名称
		/// </summary>
		string Name { get; }

		/// <summary>
		/// ベンダーID
		/// </summary>
		string Vid { get; }

		/// <summary>
		/// プロダクトID配列
		/// </summary>
		string[] Pid { get; }
		#endregion

		#region methods
		/// <summary>
		/// 自クラスの装置情報取得
		/// </summary>
		/// <param name="scope">取得範囲スコープ</param>
		/// <returns>装置情報</returns>
		IUsbDevice[] GetDevices(Scope scope);
		#endregion
	}
}
