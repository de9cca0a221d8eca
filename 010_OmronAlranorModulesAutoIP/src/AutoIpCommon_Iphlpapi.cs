using System;
using System.Runtime.InteropServices;


namespace Omron.Alranor.Modules.AutoIP
{
/// <summary>
/// IPConfigConstクラス
/// </summary>
public class IPConfigConst
{
	/// <summary>アダプタ名の最大文字列</summary>
	public const int MAX_ADAPTER_NAME = 128;

	/// <summary>ホスト名の最大文字列</summary>
	public const int MAX_HOSTNAME_LEN = 128;

	/// <summary>Domainの最大文字列</summary>
	public const int MAX_DOMAIN_NAME_LEN = 128;

	/// <summary>スコープIDの最大文字列</summary>
	public const int MAX_SCOPE_ID_LEN = 256;

	/// <summary>アダプタ概要の最大文字列</summary>
	public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;

	/// <summary>アダプタ名の最大文字列</summary>
	public const int MAX_ADAPTER_NAME_LENGTH = 256;

	/// <summary>アダプタアドレスの最大文字列</summary>
	public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

	/// <summary>Minimum entities</summary>
	public const int DEFAULT_MINIMUM_ENTITIES = 32;

	/// <summary>ERROR_BUFFER_OVERFLOW</summary>
	public const int ERROR_BUFFER_OVERFLOW = 111;

	/// <summary>ERROR_INSUFFICIENT_BUFFER</summary>
	public const int ERROR_INSUFFICIENT_BUFFER = 122;

	/// <summary>ERROR_INVALID_DATA</summary>
	public const int ERROR_INVALID_DATA = 13;

	/// <summary>ERROR_INVALID_PARAMETER</summary>
	public const int ERROR_INVALID_PARAMETER = 87;

	/// <summary>ERROR_NO_DATA</summary>
	public const int ERROR_NO_DATA = 232;

	/// <summary>ERROR_NOT_SUPPORTED</summary>
	public const int ERROR_NOT_SUPPORTED = 50;

	/// <summary>ERROR_SUCCESS</summary>
	public const int ERROR_SUCCESS = 0;
}

/// <summary>
/// IPHLPAPIクラス
/// </summary>
public class Iphlpapi
{
	/// <summary>
	/// Retrieves network parameters for the local computer.
	/// </summary>
	/// <param name="PFixedInfoBuffer">byte配列によるFixedInfo構造体のバッファへのポインタを指定する</param>
	/// <param name="size">Structure sizeのポインタを指定する</param>
	/// <return>Win32エラーコード</return>
	[DllImport("Iphlpapi.dll", CharSet=CharSet.Auto)]
	public static extern int GetNetworkParams(
		byte[] PFixedInfoBuffer,
		ref int size);

	/// <summary>
	/// Retrieves adapter information for the local computer.
	/// </summary>
	/// <param name="PAdapterInfoBuffer">byte配列によるFIP_ADAPTER_INFO構造体の配列用のバッファへのポインタ</param>
	/// <param name="size">Byte配列（PAdapterInfoBuffer）のサイズのポインタ</param>
	/// <return>Win32エラーコード</return>
	[DllImport("Iphlpapi.dll", CharSet=CharSet.Auto)]
	public static extern int GetAdaptersInfo(
		byte[] PAdapterInfoBuffer,
		ref int size);

	/// <summary>
	/// Retrieves the interface specified by the interface index.
	/// </summary>
	/// <param name="PIfTableBuffer">バイト配列の FIP_INTERFACE_INFO 構造体へのポインタであるバッファを受信する</param>
	/// <param name="size">構造体サイズのポインタ</param>
	/// <return>Win32エラーコード</return>
	[DllImport("Iphlpapi.dll", CharSet=CharSet.Auto)]
	public static extern int GetInterfaceInfo(
		byte[] PIfTableBuffer,
		ref int size);

	/// <summary>
	/// Removes the IP address.
	/// </summary>
	/// <param name="AdapterInfo">FIP_ADAPTER_INDEX_MAP構造体へのポインタ</param>
	/// <return>Win32エラーコード</return>
	[DllImport("Iphlpapi.dll", CharSet=CharSet.Auto)]
	public static extern int IpReleaseAddress(
		ref IPAdapterIndexMap AdapterInfo);

	/// <summary>
	/// Renews the IP address.
	/// </summary>
	/// <param name="AdapterInfo">FIP_ADAPTER_INDEX_MAP構造体へのポインタ</param>
	/// <return>Win32エラーコード</return>
	[DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
	public static extern int IpRenewAddress(
		ref IPAdapterIndexMap AdapterInfo);
}

/// <summary>
/// メモリコピークラス
/// </summary>
public class MemoryCopier
{
	/// <summary>
	/// バイト配列からFIXED_INFO構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のFIXED_INFO構造体</param>
	/// <param name="src">入力元のバイト配列</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void ByteArray_To_FixedInfo(
		ref FixedInfo dst,
		byte[] src,
		int size);


	/// <summary>
	/// intptrからIP_ADDR_STRING構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のIP_ADDR_STRING構造体</param>
	/// <param name="src">入力元のintptr</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void IntPtr_To_IPAddrString(
		ref IPAddrString dst,
		IntPtr src,
		int size);


	/// <summary>
	/// バイト配列からIP_ADAPTER_INFO構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のIP_ADAPTER_INFO構造体</param>
	/// <param name="src">入力元のバイト配列</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void ByteArray_To_IPAdapterInfo(
		ref IPAdapterInfo dst,
		byte[] src,
		int size);


	/// <summary>
	/// intptrからIP_ADAPTER_INFO構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のIP_ADAPTER_INFO構造体</param>
	/// <param name="src">入力元のintptr</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void IntPtr_To_IPAdapterInfo(
		ref IPAdapterInfo dst,
		IntPtr src,
		int size);


	/// <summary>
	/// Byte参照からint構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のint構造体</param>
	/// <param name="src">入力元のByte参照</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void ByteRef_To_Int(
		ref int dst,
		ref byte src,
		int size);


	/// <summary>
	/// Byte参照からIP_ADAPTER_INDEX_MAP構造体へコピー
	/// </summary>
	/// <param name="dst">出力先のIP_ADAPTER_INDEX_MAP構造体</param>
	/// <param name="src">入力元のByte</param>
	/// <param name="size">サイズ</param>
	/// <returns>なし</returns>
	[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
	public static extern void ByteRef_To_IPAdapterIndexMap(
		ref IPAdapterIndexMap dst,
		ref byte src,
		int size);
}




}
