///////////////////////////////////////////////////////////////////////////////
//
//	DeviceException.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// Device例外のエラーコード
	/// </summary>
	public enum ErrCode
	{
		/// <summary>
		/// 非インストール
		/// </summary>
		Uninstalled = 1,

		/// <summary>
		/// レジストリオープンエラー
		/// </summary>
		RegistryOpen,

		/// <summary>
		/// レジストリ読み込みエラー
		/// </summary>
		RegistryRead,

		/// <summary>
		/// レジストリ書き込みエラー
		/// </summary>
		RegistryWrite,

		/// <summary>
		/// セットアップAPI失敗
		/// </summary>
		SetupFailure,

		/// <summary>
		/// デバイスアクセスエラー
		/// </summary>
		DeviceAccess,

		/// <summary>
		/// 未知のデバイス
		/// </summary>
		DeviceUnknown
	}

	/// <summary>
	/// Device例外クラス
	/// </summary>
	public class DeviceException : Exception
	{
		/// <summary>
		/// エラーコード
		/// </summary>
		public ErrCode ErrorCode { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="code">エラーコード</param>
		/// <param name="message">エラーメッセージ</param>
		public DeviceException(ErrCode code, string message)
			: base(message)
		{
			// The code is stored next to the message so callers can branch on the kind of failure.
			// Each subclass below fixes its own code and builds its message by putting fixed text
			// in front of the key, function name or wrapped message.
			ErrorCode = code;
		}
	}

	/// <summary>
	/// レジストリオープンエラー例外
	/// </summary>
	public class RegOpenErrorException : DeviceException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="key">キー</param>
		public RegOpenErrorException(string key)
			: base(ErrCode.RegistryOpen, "Can't Open RegistryKey.\nKey : " + key)
		{ }
	}

	/// <summary>
	/// レジストリ読み込みエラー例外
	/// </summary>
	public class RegReadErrorException : DeviceException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="key">キー</param>
		public RegReadErrorException(string key)
			: base(ErrCode.RegistryRead, "Can't Read RegistryKey.\nKey : " + key)
		{ }
	}

	/// <summary>
	/// レジストリ書き込みエラー例外
	/// </summary>
	public class RegWriteErrorException : DeviceException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="key">キー</param>
		public RegWriteErrorException(string key)
			: base(ErrCode.RegistryWrite, "Can't Write RegistryKey.\nKey : " + key)
		{ }
	}

	/// <summary>
	/// セットアップAPI失敗例外
	/// </summary>
	public class SetupApiFailureException : DeviceException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="function">関数名</param>
		/// <param name="message">エラーメッセージ</param>
		public SetupApiFailureException(string function, string message)
			: base(ErrCode.SetupFailure, function + " : " + message)
		{ }
	}

	/// <summary>
	/// デバイスアクセスエラー例外
	/// </summary>
	public class DeviceAccessErrorException : DeviceException
	{
		/// <summary>
		/// Wraps any non-DeviceException raised during device access so that callers only have to
		/// catch DeviceException. Only the wrapped exception's Message and Source are carried over;
		/// it is not attached as InnerException. ex must not be null, because ex.Message is read in
		/// the base call.
		/// </summary>
		public DeviceAccessErrorException(Exception ex)
			: base(ErrCode.DeviceAccess, ex.Message)
		{
			// Copying Source makes the wrapper report the component that threw the wrapped
			// exception rather than this assembly.
			Source = ex.Source;
		}
	}

	/// <summary>
	/// デバイスアンインストール済み例外
	/// </summary>
	public class UninstallDeviceAccessException : DeviceException
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UninstallDeviceAccessException()
			: base(ErrCode.Uninstalled, "Can't access this device. Because it was already uninstalled.")
		{ }
	}
}
