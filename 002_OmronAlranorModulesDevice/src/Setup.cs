///////////////////////////////////////////////////////////////////////////////
//
//	Setup.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// Setup API 定義
	/// </summary>
	public static class Setup
	{
		/// <summary>
		/// Bufferサイズ
		/// </summary>
		public const int MAX_DEV_LEN = 512;

		#region GetClassDevs の引数で必要になる文字列の定数
		/// <summary>
		/// デバイスIDを使用する時に必要
		/// </summary>
		/// <param name="ClassGuid">Scrは、デバイス情報セットを返すクラスGUID。NULL可</param>
		/// <param name="Enumerator">Scrは、デバイスのバス名。NULL可</param>
		/// <param name="hwndParent">Scrは、デバイスが接続されているウィンドウのトップレベルウィンドウへのハンドル。NULL可</param>
		/// <param name="Flags">制御オプションを指定するビットマスク。NULL可</param>
		/// <returns>作成されたデバイス情報セットへのハンドル。エラー時はINVALID_HANDLE_VALUE</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, int Enumerator, IntPtr hwndParent, int Flags);

		/// <summary>
		/// 現在存在する全デバイスを取得する時に設定
		/// </summary>
		public const int DIGCF_PRESENT = 0x00000002;
		/// <summary>
		/// 現在のハードウエア構成の一部であるデバイスのみが含まれる
		/// </summary>
		public const int DIGCF_PROFILE = 0x00000008;
		#endregion

		#region SetupDiDestroyDeviceInfoList
		/// <summary>
		/// メモリ上の情報を破棄
		/// </summary>
		/// <param name="hDevInfoSet">SetupDiGetClassDevsで作成されたデバイス情報セットへのハンドル</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfoSet);
		#endregion

		#region SetupDiEnumDeviceInfo
		/// <summary>
		/// デバイス情報セットをインスタンス・レベルで列挙する
		/// </summary>
		/// <param name="hDevInfoSet">SetupDiGetClassDevsで作成されたデバイス情報セットへのハンドル</param>
		/// <param name="MemberIndex">デバイス情報セットのインデックスを指定(0から順に)</param>
		/// <param name="DeviceInfoData">特定のデバイスインスタンスを含むデバイス情報要素を返すデバイス情報セットの要素の構造へのポインタ。API正常時に呼出し元の関数から返される</param>
		/// <returns>MemberIndex指定のデバイスインスタンスが存在する場合はTRUE</returns>
		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern bool SetupDiEnumDeviceInfo(IntPtr hDevInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);
		#endregion

		#region SetupDiGetDeviceRegistryProperty
		#region DWORD Property
		/// <summary>
		/// デバイスの記述、レジストリ
		/// </summary>
		public const uint SPDRP_DEVICEDESC = 0x00000000;
		/// <summary>
		/// デバイスのハードウェアID
		/// </summary>
		public const uint SPDRP_HARDWAREID = 0x00000001;
		/// <summary>
		/// デバイスの互換ID
		/// </summary>
		public const uint SPDRP_COMPATIBLEIDS = 0x00000002;
		/// <summary>
		/// デバイスのNT デバイス パスのリスト
		/// </summary>
		public const uint SPDRP_NTDEVICEPATHS = 0x00000003;
		/// <summary>
		/// デバイスのサービス名
		/// </summary>
		public const uint SPDRP_SERVICE = 0x00000004;
		/// <summary>
		/// デバイスの設定フラグ
		/// </summary>
		public const uint SPDRP_CONFIGURATION = 0x00000005;
		/// <summary>
		/// デバイスの構成ベクトル
		/// </summary>
		public const uint SPDRP_CONFIGURATIONVECTOR = 0x00000006;
		/// <summary>
		/// デバイスのクラス名
		/// </summary>
		public const uint SPDRP_CLASS = 0x00000007;
		/// <summary>
		/// デバイスのクラス GUID
		/// </summary>
		public const uint SPDRP_CLASSGUID = 0x00000008;
		/// <summary>
		/// デバイスのドライバ
		/// </summary>
		public const uint SPDRP_DRIVER = 0x00000009;
		/// <summary>
		/// デバイスの構成フラグ
		/// </summary>
		public const uint SPDRP_CONFIGFLAGS = 0x0000000A;
		/// <summary>
		/// デバイスの製造会社名
		/// </summary>
		public const uint SPDRP_MFG = 0x0000000B;
		/// <summary>
		/// デバイスのフレンドリ名
		/// </summary>
		public const uint SPDRP_FRIENDLYNAME = 0x0000000C;
		/// <summary>
		/// デバイスの位置情報
		/// </summary>
		public const uint SPDRP_LOCATION_INFORMATION = 0x0000000D;
		/// <summary>
		/// デバイスの物理オブジェクトの名前
		/// </summary>
		public const uint SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E;
		/// <summary>
		/// デバイスの機能ビット
		/// </summary>
		public const uint SPDRP_CAPABILITIES = 0x0000000F;
		/// <summary>
		/// デバイスのUI番号
		/// </summary>
		public const uint SPDRP_UI_NUMBER = 0x00000010;
		/// <summary>
		/// デバイスの上位フィルタ サービス
		/// </summary>
		public const uint SPDRP_UPPERFILTERS = 0x00000011;
		/// <summary>
		/// デバイスの下位フィルタ サービス
		/// </summary>
		public const uint SPDRP_LOWERFILTERS = 0x00000012;
		#endregion

		/// <summary>
		/// デバイスのプロパティ内容を読み取る
		/// </summary>
		/// <param name="hDevInfoSet">デバイス情報セットへのハンドル</param>
		/// <param name="DeviceInfoData">DeviceInfoSetのデバイスを記述するSP_DEVINFO_DATA構造体へのPCストラクチャへのポインタ</param>
		/// <param name="Property">取得するプロパティのID</param>
		/// <param name="PropertyRegDataType">プロパティ値のRegDataTypeを受け取る値へのポインタ</param>
		/// <param name="PropertyBuffer">プロパティを受け取る値へのポインタ</param>
		/// <param name="PropertyBufferSize">PropertyBufferの大きさ</param>
		/// <param name="RequiredSize">必要なPropertyBufferの大きさを受け取る値へのポインタ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr hDevInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint PropertyRegDataType, [Out] byte[] PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize);
		#endregion

		#region SetupDiRemoveDevice
		/// <summary>
		/// 指定されたデバイスをデバイス情報セットから削除、システムから削除
		/// </summary>
		/// <param name="hDevInfoSet">デバイス情報セットへのハンドル</param>
		/// <param name="DeviceInfoData">デバイスの記述をするSP_DEVINFO_DATA構造体へのポインタ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiRemoveDevice(IntPtr hDevInfoSet, ref SP_DEVINFO_DATA DeviceInfoData);
		#endregion
		#region SetupDiSetClassInstallParams
		/// <summary>
		/// デバイスのクラスインストールパラメータを設定する
		/// </summary>
		/// <param name="DeviceInfoSet">デバイス情報セットへのハンドル</param>
		/// <param name="DeviceInfoData">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <param name="ClassInstallParams">SP_CLASSINSTALL_HEADER構造ブロックへのポインタ</param>
		/// <param name="ClassInstallParamsSize">クラスインストールパラメータの大きさ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiSetClassInstallParams(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, IntPtr ClassInstallParams, int ClassInstallParamsSize);

		/// <summary>
		/// ドライバの状態変更要求、ハードウエア状態の変更
		/// </summary>
		public const int DIF_PROPERTYCHANGE = 0x00000012;
		#endregion

		#region SetupDiCallClassInstaller
		/// <summary>
		/// 指定されたシステム・デバイスのインストールを行う
		/// </summary>
		/// <param name="InstallFunction">デバイスインストーラの機能コード</param>
		/// <param name="DeviceInfoSet">デバイス情報セットへのハンドル</param>
		/// <param name="DeviceInfoData">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto)]
		public static extern bool SetupDiCallClassInstaller(uint InstallFunction, IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData);
		#endregion

		#region SetupDiChangeState
		/// <summary>
		/// 現在のハードウェア構成内でデバイスの状態を変更する
		/// </summary>
		/// <param name="DeviceInfoSet">デバイス情報セットへのハンドル</param>
		/// <param name="DeviceInfoData">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto)]
		public static extern bool SetupDiChangeState(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData);
		/// <summary>
		/// デバイスを現在のハードウェア構成内で有効にする
		/// </summary>
		public const int DICS_ENABLE = 1;
		/// <summary>
		/// デバイスを現在のハードウェア構成内で無効にする
		/// </summary>
		public const int DICS_DISABLE = 2;
		#endregion

		#region SP_PROPCHANGE_PARAMS
		/// <summary>
		/// デバイス プロパティの変更インストール機能のクラスインストーラのパラメーター
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SP_PROPCHANGE_PARAMS
		{
			/// <summary>
			/// ClassInstallHeader
			/// </summary>
			public SP_CLASSINSTALL_HEADER ClassInstallHeader = new SP_CLASSINSTALL_HEADER();
			/// <summary>
			/// 現在の状態への意味のある参照ではない
			/// </summary>
			public int StateChange;
			/// <summary>
			/// 変更が影響を受ける範囲
			/// </summary>
			public int Scope;
			/// <summary>
			/// ハードウェアプロファイル
			/// </summary>
			public int HwProfile;

		}
		/// <summary>
		/// 現在の構成情報に対してのみ行われるデバイス操作
		/// </summary>
		public const int DICS_FLAG_CONFIGSPECIFIC = 0x00000002;
		/// <summary>
		/// 現在の構成情報からでさえデバイスインストールを行う
		/// </summary>
		public const int DICS_FLAG_GLOBAL = 0x00000001;
		/// <summary>
		/// 一般的なハードウェア プロファイル情報に対してのみ行われるデバイス操作（設定でハードウェアプロファイルを変更した際にすべてに影響します）
		/// </summary>
		public const int DICS_FLAG_CONFIGGENERAL = 0x00000004;
		#endregion

		#region SP_CLASSINSTALL_HEADER
		/// <summary>
		/// 機能を持った構造体のヘッダを実行するインストーラのヘッダ
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SP_CLASSINSTALL_HEADER
		{
			/// <summary>
			/// 構造化のサイズ
			/// </summary>
			public int cbSize;
			/// <summary>
			/// インストール機能の値
			/// </summary>
			public int InstallFunction;
		}
		#endregion
		#region SP_DEVINFO_DATA
		/// <summary>
		/// デバイス情報要素を識別する
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SP_DEVINFO_DATA
		{
			/// <summary>
			/// 構造化サイズ
			/// </summary>
			public uint cbSize;
			/// <summary>
			/// デバイスインストールクラスGUID
			/// </summary>
			public Guid ClassGuid;
			/// <summary>
			/// デバイスインスタンス
			/// </summary>
			public uint DevInst;
			/// <summary>
			/// 内部使用
			/// </summary>
			public IntPtr Reserved;
		}
		#endregion

		#region SetupDiClassGuidsFromName
		/// <summary>
		/// 与えられたデバイスクラスによるデバイスインスタンスのGUID取得
		/// </summary>
		/// <param name="ClassName">デバイスセットアップ クラス名</param>
		/// <param name="ClassGuidArray1stItem">デバイスクラスを識別するGUIDのリストを受け取るバッファへのポインタ</param>
		/// <param name="ClassGuidArraySize">ClassGuidArray1stItemパラメータで指定された配列（バッファ）の容量</param>
		/// <param name="RequiredSize">指定された配列に必要な要素数を受け取る値へのポインタ</param>
		/// <returns>成功結果</returns>
		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern bool SetupDiClassGuidsFromName(string ClassName, ref Guid ClassGuidArray1stItem, uint ClassGuidArraySize, out uint RequiredSize);
		#endregion
	}
}
