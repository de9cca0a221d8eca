///////////////////////////////////////////////////////////////////////////////
//
//	Interface.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// デバイス インターフェース
	/// </summary>
	public interface IDevice
	{
		#region properties
		/// <summary>
		/// デバイスインスタンス
		/// </summary>
		uint DevInst { get; }

		/// <summary>
		/// クラス名称
		/// </summary>
		string Class { get; }

		/// <summary>
		/// デバイス名称
		/// </summary>
		string Name { get; }

		/// <summary>
		/// デバイス表示名称
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// ドライバレジストリキー
		/// </summary>
		string DriverKey { get; }

		/// <summary>
		/// ハードウェアレジストリキー
		/// </summary>
		string HardwareKey { get; }

		/// <summary>
		/// 製造会社
		/// </summary>
		string Manufacturer { get; }

		/// <summary>
		/// デバイスがインストールされているかを取得
		/// </summary>
		bool IsInstalled { get; }

		/// <summary>
		/// デバイスがPCに接続されているかを取得
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// デバイスが有効か否かを取得
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// 与えられたデバイスクラスによるデバイスIDのGUID
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// デバイスドライバ名
		/// </summary>
		string[] Drivers { get; }
		#endregion

		#region methods
		/// <summary>
		/// デバイス情報の一致確認
		/// </summary>
		/// <param name="dev">比較対象</param>
		/// <returns>比較結果</returns>
		bool IsEquals(IDevice dev);
		#endregion
	}

	/// <summary>
	/// 製品情報 インターフェース
	/// </summary>
	public interface IProduct
	{
		#region public const
		/// <summary>
		/// 製品名
		/// </summary>
		string Name { get; }
		/// <summary>
		/// シリアル番号
		/// </summary>
		string Number { get; }
		/// <summary>
		/// タイプ
		/// </summary>
		string Type { get; }
		/// <summary>
		/// Firmwareバージョン
		/// </summary>
		string FirmwareVersion { get; }
		/// <summary>
		/// Lot番号
		/// </summary>
		string LotNumber { get; }
		/// <summary>
		/// デバイス情報
		/// </summary>
		string DeviceInfo { get; }
		#endregion

		#region method
		/// <summary>
		/// 製品情報の一致確認
		/// </summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		bool IsEquals(IProduct obj);
		#endregion
	}
}
