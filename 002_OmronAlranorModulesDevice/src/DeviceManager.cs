///////////////////////////////////////////////////////////////////////////////
//
//	DeviceManager.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;

namespace Omron.Alranor.Modules.Device
{
	#region enum Scope
	/// <summary>
	/// デバイスの取得範囲
	/// </summary>
	public enum Scope
	{
		/// <summary>
		/// 現在のハードウェア構成の一部であるデバイスのみが含まれる
		/// </summary>
		S_PROFILE = Setup.DIGCF_PROFILE,

		/// <summary>
		/// 現在存在する全デバイスを取得する時に設定
		/// </summary>
		S_PRESENT = Setup.DIGCF_PRESENT,

		/// <summary>
		/// 全インストール済みデバイスが含まれる
		/// </summary>
		S_ALLDEVICES = 0x00000000,

		// Names the PPP (011) and Serial (012, 021) parts use for the same scopes.
		AllHardware = S_ALLDEVICES,
		CurrentModel = S_PROFILE,
		Network = S_PRESENT,
		UsbDevice = S_PRESENT
	}
	#endregion

	/// <summary>
	/// デバイス管理クラス
	/// </summary>
	public static class DeviceManager
	{
		#region API
		/// <summary>
		/// Win32 API FormatMessage
		/// </summary>
		#region Work
		[DllImport("kernel32.dll")]
		private static extern uint FormatMessage(uint Flags, IntPtr Source, uint MessageId, uint LanguageId, StringBuilder Buffer, int Size, IntPtr Arguments);
		#endregion
		#endregion

		/// <summary>
		/// システムに接続している指定した条件の一致デバイスを取得
		/// </summary>
		/// <param name="Class">検索条件のクラス</param>
		/// <param name="hardwareKey">検索条件のハードウェアキー</param>
		/// <param name="scope">デバイスの取得範囲</param>
		/// <returns>取得結果を戻り値に返す</returns>
		public static IDevice GetDevice(string Class, string hardwareKey, Scope scope)
		{
			// A null key is rejected up front, because ToUpperInvariant on it would otherwise
			// throw inside the loop.
			if (hardwareKey == null)
				throw new ArgumentNullException();

			// Each lookup enumerates the whole class through SetupAPI and then filters the result
			// in memory.
			IDevice[] arry = GetAllDevices(Class, scope);
			if (arry != null)
			{
				// Keys are compared case-insensitively and the first match is returned. When the
				// class has no devices or nothing matches, the result is null rather than an
				// exception.
				foreach (IDevice dev in arry)
					if (hardwareKey.ToUpperInvariant() == dev.HardwareKey.ToUpperInvariant())
						return dev;
			}
			return null;
		}

		/// <summary>
		/// システムに現在認識されているクラスに属するデバイス情報の取得
		/// </summary>
		/// <param name="Class">検索条件のクラス</param>
		/// <param name="name">検索条件のデバイス名</param>
		/// <param name="scope">デバイスの取得範囲</param>
		/// <returns>取得したデバイス情報のサマリを含む配列</returns>
		public static IDevice[] GetDevices(string Class, string name, Scope scope)
		{
			if (name == null)
				throw new ArgumentNullException();

			IDevice[] arry = GetAllDevices(Class, scope);
			if (arry != null)
			{
				// Devices are matched on their description, case-insensitively. Several devices
				// can share one description, which is why an array is returned. When nothing
				// matches the result is null, never an empty array.
				ArrayList List = new ArrayList();
				foreach (IDevice dev in arry)
					if (name.ToUpperInvariant() == dev.Name.ToUpperInvariant())
						List.Add(dev);
				if (List.Count == 0)
					return null;
				return (IDevice[])List.ToArray(typeof(IDevice));
			}
			return null;
		}

		/// <summary>
		/// システムに現在認識されているクラスに属するデバイス情報の取得
		/// </summary>
		/// <param name="Class">検索条件のクラス</param>
		/// <param name="scope">デバイスの取得範囲</param>
		/// <returns>取得したデバイス情報のサマリを含む配列</returns>
		public static IDevice[] GetAllDevices(string Class, Scope scope)
		{
			if (Class == null)
				throw new ArgumentNullException();

			IntPtr hDevInfo = IntPtr.Zero;

			try
			{
				// CreateClassDevs maps Class to its GUID and opens a device information set. The
				// finally block below always releases that set.
				hDevInfo = CreateClassDevs(Class, scope);
				ArrayList List = new ArrayList();
				bool flg = true;
				uint index = 0;
				// Indices 0, 1, 2 and so on are tried until SetupDiEnumDeviceInfo returns false. A
				// class with three devices therefore makes four calls, and the last one ends the
				// loop.
				while (flg)
				{
					Setup.SP_DEVINFO_DATA DeviceInfoData = new Setup.SP_DEVINFO_DATA();
					// cbSize has to be set on every fresh structure before the call, because
					// SetupAPI checks it against the layout it expects.
					DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);
					flg = Setup.SetupDiEnumDeviceInfo(hDevInfo, index, ref DeviceInfoData);
					if (flg)
					{
						// A property that cannot be read comes back as an empty string, so any of
						// the fields below can be empty.
						string name = GetRegistryProperty(hDevInfo, ref DeviceInfoData, Setup.SPDRP_DEVICEDESC);
						if (!string.IsNullOrEmpty(name))
						{
							// Only the text before the first embedded NUL is kept; a multi-string
							// value "A\0B" becomes "A".
							int idx = name.IndexOf('\x00');
							if (idx >= 0)
								name = name.Remove(idx);
						}

						string displayName = GetRegistryProperty(hDevInfo, ref DeviceInfoData, Setup.SPDRP_FRIENDLYNAME);
						// FriendlyName is optional, so the description is used in its place when
						// it is empty.
						if (string.IsNullOrEmpty(displayName))
							displayName = name;

						string driver = GetRegistryProperty(hDevInfo, ref DeviceInfoData, Setup.SPDRP_DRIVER);
						// The driver property is relative to the Class branch. Turning it into a
						// full HKLM path lets Device open it directly.
						if (!string.IsNullOrEmpty(driver))
							driver = @"SYSTEM\CurrentControlSet\Control\Class\" + driver;

						// Unlike the property reads, a failure here throws
						// SetupApiFailureException and stops the whole enumeration.
						string hardwareKey = GetHardwareKey(ref DeviceInfoData);

						string manufacturer = GetRegistryProperty(hDevInfo, ref DeviceInfoData, Setup.SPDRP_MFG);
						if (!string.IsNullOrEmpty(manufacturer))
						{
							int idx = manufacturer.IndexOf('\x00');
							if (idx >= 0)
								manufacturer = manufacturer.Remove(idx);
						}

						// The caller's Class string is passed as given; the Device constructor
						// upper-cases it.
						List.Add(new Device(DeviceInfoData.DevInst, Class, name, displayName, driver, hardwareKey, manufacturer));
					}
					index++;
				}
				if (List.Count == 0)
					return null;
				return (IDevice[])List.ToArray(typeof(IDevice));
			}
			catch (DeviceException)
			{
				// DeviceExceptions pass through unchanged, and every other exception is wrapped by
				// the next handler.
				throw;
			}
			catch (Exception ex)
			{
				throw new DeviceAccessErrorException(ex);
			}
			finally
			{
				// This runs on every exit path. If CreateClassDevs threw, hDevInfo is still Zero
				// and DestroyClassDevs does nothing.
				DestroyClassDevs(hDevInfo);
			}
		}

		/// <summary>
		/// デバイスを有効にする
		/// </summary>
		/// <param name="dev">対象デバイス</param>
		/// <returns>実行結果</returns>
		public static bool Enable(IDevice dev)
		{
			return ChangeState(dev, Setup.DICS_ENABLE);
		}

		/// <summary>
		/// デバイスを無効にする
		/// </summary>
		/// <param name="dev">対象デバイス</param>
		/// <returns>実行結果</returns>
		public static bool Disable(IDevice dev)
		{
			return ChangeState(dev, Setup.DICS_DISABLE);
		}

		/// <summary>
		/// デバイスステータス変更（有効化/無効化）
		/// </summary>
		/// <param name="Dev">対象ステータス</param>
		/// <param name="State">設定値（DICS_ENABLE, DICS_DISABLE）</param>
		/// <returns>実行結果</returns>
		private static bool ChangeState(IDevice Dev, int State)
		{
			// This check sits outside the try, so a null Dev leaves as a plain
			// ArgumentNullException.
			if (Dev == null)
				throw new ArgumentNullException();

			IntPtr hDevInfo = IntPtr.Zero;

			try
			{
				// Only devices of the profile scope are searched, so a device outside the current
				// hardware configuration is not found and the result is false.
				hDevInfo = CreateClassDevs(Dev.Class, Scope.S_PROFILE);
				bool flg = true;
				uint index = 0;
				while (flg)
				{
					Setup.SP_DEVINFO_DATA DeviceInfoData = new Setup.SP_DEVINFO_DATA();
					DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);
					flg = Setup.SetupDiEnumDeviceInfo(hDevInfo, index, ref DeviceInfoData);
					if (flg)
					{
						// The key is compared with Dev.HardwareKey by exact, case-sensitive
						// equality, unlike GetDevice. The first matching device is changed and its
						// result is returned.
						if (GetHardwareKey(ref DeviceInfoData) == Dev.HardwareKey)
							return ChangeState(hDevInfo, ref DeviceInfoData, State);
					}
					index++;
				}
				return false;
			}
			catch (DeviceException e)
			{
				throw e;
			}
			catch (Exception ex)
			{
				throw new DeviceAccessErrorException(ex);
			}
			finally
			{
				DestroyClassDevs(hDevInfo);
			}
		}

		/// <summary>
		/// デバイスステータス変更（有効化/無効化）
		/// </summary>
		/// <param name="Infos">デバイス情報</param>
		/// <param name="Info">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <param name="State">設定値（DICS_ENABLE, DICS_DISABLE）</param>
		/// <returns>実行結果</returns>
		private static bool ChangeState(IntPtr Infos, ref Setup.SP_DEVINFO_DATA Info, int State)
		{
			#region Create SP_PROPCHANGE_PARAMS
			// The request is built as a property-change parameter block whose header tells the
			// class installer which install function the parameters belong to.
			Setup.SP_PROPCHANGE_PARAMS PropChange = new Setup.SP_PROPCHANGE_PARAMS();
			// クラスインストールヘッダの情報設定
			PropChange.ClassInstallHeader.cbSize = Marshal.SizeOf(PropChange.ClassInstallHeader);
			// This has to match the DIF_PROPERTYCHANGE passed to SetupDiCallClassInstaller below,
			// or the parameters would not apply to that call.
			PropChange.ClassInstallHeader.InstallFunction = Setup.DIF_PROPERTYCHANGE;
			// ステータス変更の情報設定
			PropChange.Scope = Setup.DICS_FLAG_CONFIGGENERAL;
			PropChange.HwProfile = 0x00000000;
			// State is DICS_ENABLE or DICS_DISABLE, as passed by Enable or Disable.
			PropChange.StateChange = State;  // 無効化/有効化の情報
			#endregion
			// SP_PROPCHANGE_PARAMS構造体のメモリを確保してバッファにコピー

			IntPtr Ptr = Marshal.AllocHGlobal(Marshal.SizeOf(PropChange));
			try
			{
				// The managed class is copied into unmanaged memory because the import takes a raw
				// pointer and a byte size.
				Marshal.StructureToPtr(PropChange, Ptr, true);
				// デバイスのセットアップクラスで状態変更(無効化/有効化)のセットアップパラメータを設定(クラスインストールパラメータを設定)
				if (!Setup.SetupDiSetClassInstallParams(Infos, ref Info, Ptr, Marshal.SizeOf(PropChange)))
					return false;
				// クラスインストールパラメータに沿って指定したデバイスのインストールを実行
				if (!Setup.SetupDiCallClassInstaller(Setup.DIF_PROPERTYCHANGE, Infos, ref Info))
					return false;
				// The order is required: the parameters are attached to the device first, and then
				// the class installer applies them. A failure at either step returns false with no
				// exception and no error text.
				return true;
			}
			finally
			{
				// The unmanaged buffer is freed on every path, including the early returns above.
				Marshal.FreeHGlobal(Ptr);
			}
		}

		/// <summary>
		/// 対象デバイスのアンインストール
		/// </summary>
		/// <param name="Dev">デバイス情報</param>
		/// <returns>実行結果</returns>
		public static bool Remove(IDevice Dev)
		{
			IntPtr hDevInfo = IntPtr.Zero;
			try
			{
				// This check is inside the try. ArgumentNullException is not a DeviceException, so
				// it reaches the general handler and leaves as DeviceAccessErrorException.
				if (Dev == null)
					throw new ArgumentNullException();

				// The all-devices scope is searched, which is wider than the profile scope that
				// Enable and Disable use.
				hDevInfo = CreateClassDevs(Dev.Class, Scope.S_ALLDEVICES);
				bool flg = true;
				uint index = 0;
				while (flg)
				{
					Setup.SP_DEVINFO_DATA DeviceInfoData = new Setup.SP_DEVINFO_DATA();
					DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);
					flg = Setup.SetupDiEnumDeviceInfo(hDevInfo, index, ref DeviceInfoData); // デバイス列挙
					if (flg)  // デバイス列挙成功
					{
						// erase device
						if (GetHardwareKey(ref DeviceInfoData) == Dev.HardwareKey)
							return Setup.SetupDiRemoveDevice(hDevInfo, ref DeviceInfoData);
					}
					index++;
				}
				// false means no device of the class has an exactly matching key. Otherwise the
				// result of SetupDiRemoveDevice for the first match has already been returned.
				return false;
			}
			catch (DeviceException e)
			{
				throw e;
			}
			catch (Exception ex)
			{
				throw new DeviceAccessErrorException(ex);
			}
			finally
			{
				DestroyClassDevs(hDevInfo);
			}
		}

		/// <summary>
		/// システム・デバイスの再スキャン
		/// </summary>
		/// <param name="Dev">デバイス情報</param>
		public static void Rescan(IDevice Dev)
		{
			// Dev must not be null. No result or failure is reported back to the caller.
			CfgMgr.Rescan(Dev.DevInst);
		}

		/// <summary>
		/// ドライバ名の取得
		/// </summary>
		/// <param name="Class">検索条件のクラス</param>
		/// <param name="Name">システム登録名称</param>
		/// <returns>ドライバ名</returns>
		public static string[] GetDrivers(string Class, string Name)
		{
			IntPtr hDevInfo = IntPtr.Zero;
			try
			{
				hDevInfo = CreateClassDevs(Class, Scope.S_PROFILE);
				bool flg = true;
				uint index = 0;
				while (flg)
				{
					Setup.SP_DEVINFO_DATA DeviceInfoData = new Setup.SP_DEVINFO_DATA();
					DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);
					flg = Setup.SetupDiEnumDeviceInfo(hDevInfo, index, ref DeviceInfoData);
					// Unlike in GetAllDevices, the description is compared as it was read,
					// case-sensitively and without cutting at an embedded NUL. Only the first
					// matching device is used.
					if (flg && Name == GetRegistryProperty(hDevInfo, ref DeviceInfoData, Setup.SPDRP_DEVICEDESC))
					{
						ArrayList list = new ArrayList();
						// The list holds the function service followed by the upper and lower
						// filter services of this one device.
						string[] services = GetServices(hDevInfo, ref DeviceInfoData);
						if (services.Length == 0)
							return null;
						foreach (string service in services)
						{
							// A service with no ImagePath is skipped. A service whose key cannot
							// be opened throws RegOpenErrorException and ends the whole call.
							string driver = GetDriver(service);
							if (driver != null)
								list.Add(driver);
						}
						if (list.Count == 0)
							return null;
						return (string[])list.ToArray(typeof(string));
					}
					index++;
				}
				return null;
			}
			catch (DeviceException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new DeviceAccessErrorException(ex);
			}
			finally
			{
				DestroyClassDevs(hDevInfo);
			}
		}

		/// <summary>
		/// サービスの取得
		/// </summary>
		/// <param name="Infos">デバイス情報</param>
		/// <param name="Info">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <returns>サービス</returns>
		private static string[] GetServices(IntPtr Infos, ref Setup.SP_DEVINFO_DATA Info)
		{
			// One NUL-separated string is built and then split. For example, service "a", upper
			// "b\0c" and lower "" give "a\0b\0c" and then ["a","b","c"]. Multi-string filters keep
			// their inner NULs, so each filter becomes its own entry.
			string services = GetRegistryProperty(Infos, ref Info, Setup.SPDRP_SERVICE);
			string upper = GetRegistryProperty(Infos, ref Info, Setup.SPDRP_UPPERFILTERS);
			if (upper != "")
			{
				services += "\0";
				services += upper;
			}
			string lower = GetRegistryProperty(Infos, ref Info, Setup.SPDRP_LOWERFILTERS);
			if (lower != "")
			{
				services += "\0";
				services += lower;
			}
			// Split keeps empty entries, so a service property that cannot be read leaves an empty
			// first element.
			return services.Split(new char[] { '\0' });
		}

		/// <summary>
		/// ドライバの取得
		/// </summary>
		/// <param name="Service">サービス</param>
		/// <returns>ドライバ</returns>
		private static string GetDriver(string Service)
		{
			string Key = @"SYSTEM\CurrentControlSet\Services\" + Service;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Key);
			if (key == null)
				throw new RegOpenErrorException(Key);
			// The key is closed right after this read, and a missing ImagePath gives null.
			string path = (string)key.GetValue("ImagePath");
			key.Close();
			if (path == null)
				return null;
			// A relative ImagePath is taken as relative to WINDIR. For example, C:\Windows and
			// system32\drivers\x.sys give C:\Windows\system32\drivers\x.sys.
			if (path.StartsWith(@"\SystemRoot\", StringComparison.OrdinalIgnoreCase))
				path = path.Substring(@"\SystemRoot\".Length);
			else if (path.StartsWith("\\") || (path.Length > 1 && path[1] == ':'))
				return path;
			return Environment.GetEnvironmentVariable("WINDIR") + "\\" + path;
		}

		/// <summary>
		/// 与えられたデバイスクラスによるデバイスIDのGUID取得
		/// </summary>
		/// <param name="Class">デバイスクラス</param>
		/// <returns>GUID</returns>
		public static Guid GetGuid(string Class)
		{
			uint cnt = 0;
			Guid guid = new Guid();
			// The buffer holds one GUID, so for a name that maps to several GUIDs only the first
			// is returned. Failure raises SetupApiFailureException with the class name and the
			// system error text.
			if (!Setup.SetupDiClassGuidsFromName(Class, ref guid, 1, out cnt) || cnt == 0)
				throw new SetupApiFailureException("SetupDiClassGuidsFromName()", Class + " " + GetErrorMessage((uint)Marshal.GetLastWin32Error()));
			return guid;
		}

		/// <summary>
		/// Invoked SetupDiGetClassDevs()
		/// </summary>
		/// <param name="Class">デバイスクラス</param>
		/// <param name="scope">デバイスの取得範囲</param>
		/// <returns>デバイス情報へのハンドル</returns>
		private static IntPtr CreateClassDevs(string Class, Scope scope)
		{
			Guid Guid = GetGuid(Class);
			// Passing 0 for Enumerator means no bus filter. Scope values are the DIGCF flags
			// themselves, so the cast passes them straight through.
			IntPtr handle = Setup.SetupDiGetClassDevs(ref Guid, 0, IntPtr.Zero, (int)scope);
			if (handle == IntPtr.Zero)
				throw new SetupApiFailureException("SetupDiGetClassDevs()", GetErrorMessage((uint)Marshal.GetLastWin32Error()));
			return handle;
		}

		/// <summary>
		/// Invoked SetupDiDestroyDeviceInfoList()
		/// </summary>
		/// <param name="Infos">デバイス情報</param>
		private static void DestroyClassDevs(IntPtr Infos)
		{
			// The Zero guard lets callers run this from finally even when no handle was ever
			// created.
			if (Infos != IntPtr.Zero)
			{
				// A failure here throws. When this runs from finally, that exception replaces any
				// exception already in flight.
				if (!Setup.SetupDiDestroyDeviceInfoList(Infos))
					throw new SetupApiFailureException("SetupDiDestroyDeviceInfoList()", GetErrorMessage((uint)Marshal.GetLastWin32Error()));
			}
		}

		/// <summary>
		/// プロパティの取得
		/// </summary>
		/// <param name="Infos">デバイス情報</param>
		/// <param name="Info">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <param name="Property">取得対象となるプロパティ</param>
		/// <returns>プロパティ</returns>
		private static string GetRegistryProperty(IntPtr Infos, ref Setup.SP_DEVINFO_DATA Info, uint Property)
		{
			UInt32 RegDataType = 0;
			UInt32 RequiredSize = 0;
			// The buffer is fixed at 512 bytes. A property larger than that makes the call fail,
			// and the property is reported as an empty string with no retry at RequiredSize.
			Byte[] PropertyBuffer = new Byte[Setup.MAX_DEV_LEN];
			if (!Setup.SetupDiGetDeviceRegistryProperty(Infos, ref Info, Property, out RegDataType, PropertyBuffer, Setup.MAX_DEV_LEN, out RequiredSize))
				return "";
			// The whole buffer is decoded as UTF-16 whatever the property's data type. For "COM1",
			// 8 bytes hold text, and the rest decode as NUL characters, which TrimEnd removes.
			// NULs between multi-string entries stay in place.
			return new System.Text.UnicodeEncoding().GetString(PropertyBuffer).TrimEnd(new char[] { '\x00' });
		}

		/// <summary>
		/// ハードウェアキーの取得
		/// </summary>
		/// <param name="Info">SP_DEVINFO_DATA構造のアドレスへのポインタ</param>
		/// <returns>ハードウェアキー</returns>
		private static string GetHardwareKey(ref Setup.SP_DEVINFO_DATA Info)
		{
			StringBuilder id = new StringBuilder("");
			// The capacity matches the 512-character length passed to CM_Get_Device_ID, so the
			// buffer the call writes into is as large as it is told.
			id.Capacity = Setup.MAX_DEV_LEN;
			if (CfgMgr.CM_Get_Device_ID(Info.DevInst, id, Setup.MAX_DEV_LEN, 0) != CfgMgr.CR_SUCCESS)
				throw new SetupApiFailureException("CM_Get_Device_ID()", GetErrorMessage((uint)Marshal.GetLastWin32Error()));
			string strID = id.ToString();
			// An empty instance ID gives an empty key rather than the bare Enum path.
			if (strID == "")
				return "";
			// The result is a path relative to HKLM, in the form
			// SYSTEM\CurrentControlSet\Enum\<device instance ID>, which Device opens under
			// Registry.LocalMachine.
			return @"SYSTEM\CurrentControlSet\Enum\" + strID;
		}

		/// <summary>
		/// エラーメッセージ取得
		/// </summary>
		/// <param name="errCode">エラーコード</param>
		/// <returns>エラーメッセージ</returns>
		private static string GetErrorMessage(uint errCode)
		{
			// The buffer holds 512 characters. If FormatMessage fails, the buffer stays empty and
			// the message is an empty string.
			StringBuilder ErrorMessage = new StringBuilder(Setup.MAX_DEV_LEN);
			FormatMessage(0x00001000, IntPtr.Zero, errCode, 0, ErrorMessage, ErrorMessage.Capacity, IntPtr.Zero);
			return ErrorMessage.ToString();
		}
	}
}
