///////////////////////////////////////////////////////////////////////////////
//
//	Device.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// デバイス情報基底クラス
	/// </summary>
	public class Device : IDevice
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="DevInst">デバイスインスタンス</param>
		/// <param name="Class">クラス名称</param>
		/// <param name="Name">デバイス名</param>
		/// <param name="DisplayName">デバイス表示名</param>
		/// <param name="DriverKey">ドライバレジストリキー</param>
		/// <param name="HardwareKey">ハードウェアレジストリキー</param>
		/// <param name="Manufacturer">メーカー</param>
		public Device(		uint DevInst,
							string Class,
							string Name,
							string DisplayName,
							string DriverKey,
							string HardwareKey,
							string Manufacturer)
		{
			// Every value is stored exactly as given except Class, which is normalised below.
			this.DevInst = DevInst;
			// Upper-casing with the invariant culture makes records built from differently cased
			// class names compare equal in IsEquals; for example "ports" is stored as "PORTS". A
			// null Class throws NullReferenceException here.
			this.Class = Class.ToUpperInvariant();
			this.Name = Name;
			this.DisplayName = DisplayName;
			this.DriverKey = DriverKey;
			this.HardwareKey = HardwareKey;
			this.Manufacturer = Manufacturer;
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="dev">コピー元</param>
		public Device(IDevice dev)
		{
			// DevInst is copied as well, so the copy refers to the same device instance as the
			// source.
			DevInst = dev.DevInst;
			// Class is upper-cased again because the source may be another IDevice implementation
			// that does not normalise it.
			Class = dev.Class.ToUpperInvariant();
			Name = dev.Name;
			DisplayName = dev.DisplayName;
			DriverKey = dev.DriverKey;
			HardwareKey = dev.HardwareKey;
			Manufacturer = dev.Manufacturer;
		}

		#region public const wc
		/// <summary>
		/// デバイスインスタンス
		/// </summary>
		public virtual uint DevInst { get; private set; }

		/// <summary>
		/// クラス名称
		/// </summary>
		public virtual string Class { get; private set; }

		/// <summary>
		/// デバイス名称
		/// </summary>
		public virtual string Name { get; private set; }

		/// <summary>
		/// デバイス表示名称
		/// </summary>
		public virtual string DisplayName { get; private set; }

		/// <summary>
		/// ドライバレジストリキー
		/// </summary>
		public virtual string DriverKey { get; private set; }

		/// <summary>
		/// ハードウェアレジストリキー
		/// </summary>
		public virtual string HardwareKey { get; private set; }

		/// <summary>
		/// 製造会社
		/// </summary>
		public virtual string Manufacturer { get; private set; }

		/// <summary>
		/// デバイスがインストールされているかを取得
		/// </summary>
		public virtual bool IsInstalled
		{
			get
			{
				// Each read enumerates the whole class again with the profile scope and looks up
				// HardwareKey case-insensitively, so the value reflects the system at the moment
				// of the call and can change between two reads.
				return DeviceManager.GetDevice(Class, HardwareKey, Scope.S_PROFILE) != null;
			}
		}

		/// <summary>
		/// デバイスがPCに接続されているかを取得
		/// </summary>
		public virtual bool IsConnected
		{
			get
			{
				// This is checked first so that a device that has gone raises
				// UninstallDeviceAccessException instead of quietly reporting false.
				if (!IsInstalled)
					throw new UninstallDeviceAccessException();
				// The present scope lists only attached devices, so an installed but unplugged
				// device gives false here.
				return DeviceManager.GetDevice(Class, HardwareKey, Scope.S_PRESENT) != null;
			}
		}

		/// <summary>
		/// デバイスが有効か否かを取得
		/// </summary>
		public virtual bool IsEnabled
		{
			get
			{
				if (!IsInstalled)
					throw new UninstallDeviceAccessException();
				// Both the per-profile flags and the device's own flags must read as zero, or be
				// missing, for the device to count as enabled. A nonzero value in either one gives
				// false.
				return GetCSConfigFlags() && GetConfigFlags();
			}
		}

		/// <summary>
		/// 与えられたデバイスクラスによるデバイスIDのGUIDを取得
		/// </summary>
		public virtual Guid Guid
		{
			get
			{
				// The class name is resolved again on every read. An unknown name throws
				// SetupApiFailureException.
				return DeviceManager.GetGuid(Class);
			}
		}

		/// <summary>
		/// デバイスドライバ名
		/// </summary>
		public virtual string[] Drivers
		{
			get
			{
				// The lookup goes by the description in Name, not by HardwareKey, so the first
				// device of the class with that description supplies the list. The result can be
				// null.
				return DeviceManager.GetDrivers(Class, Name);
			}
		}
		#endregion

		#region protected method
		/// <summary>
		/// COMポートの取得
		/// </summary>
		/// <returns>指定デバイスのCOMポート</returns>
		protected string GetComPort()
		{
			string ret = string.Empty;
			// The port name is stored under the device's own Enum key, in its Device Parameters
			// subkey, for example SYSTEM\CurrentControlSet\Enum\<id>\Device Parameters.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(HardwareKey + "\\Device Parameters");
			if (key == null)
				throw new RegOpenErrorException(HardwareKey + "\\Device Parameters");
			try
			{
				// A missing PortName value gives null. A value of another registry type fails the
				// cast and is reported as RegReadErrorException.
				ret = (string)key.GetValue("PortName");
			}
			catch (Exception)
			{
				throw new RegReadErrorException("PortName");
			}
			finally
			{
				// Closing in finally releases the key handle both after a successful read and
				// after the read throws.
				key.Close();
			}
			return ret;
		}

		/// <summary>
		/// 有効化設定の取得
		/// </summary>
		/// <returns>有効化設定</returns>
		protected bool GetCSConfigFlags()
		{
			// The per-profile flags are kept under Hardware Profiles\Current, with the same
			// relative path as the device's Enum key appended.
			string Key = @"SYSTEM\CurrentControlSet\Hardware Profiles\Current\" + HardwareKey;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Key);
			// When the key is missing there is no per-profile setting, and that is treated as
			// enabled.
			if (key == null)
				return true;
			bool ret = false;
			try
			{
				// A missing value gives null, and casting null to int throws into the catch below.
				// So an explicit 0 and a missing value both give true, and only a nonzero integer
				// gives false.
				ret = (int)key.GetValue("CSConfigFlags") == 0;
			}
			catch (Exception)
			{
				ret = true;
			}
			key.Close();
			return ret;
		}

		/// <summary>
		/// 無効化設定の取得
		/// </summary>
		/// <returns>無効化設定</returns>
		protected bool GetConfigFlags()
		{
			// The same rule as GetCSConfigFlags applies, but the value is read from the device's
			// Enum key itself rather than from the profile branch.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(HardwareKey);
			if (key == null)
				return true;
			bool ret = false;
			try
			{
				ret = (int)key.GetValue("ConfigFlags") == 0;
			}
			catch (Exception)
			{
				ret = true;
			}
			key.Close();
			return ret;
		}
		#endregion

		#region protected method (UsbDevice)
		/// <summary>
		/// UserInitのクリア
		/// </summary>
		protected void ClearUserInitKey()
		{
			// The key is opened writable because SetValue would throw on a read-only handle.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(DriverKey, true);
			if (key == null)
				throw new RegOpenErrorException(DriverKey);
			try
			{
				// An empty string is written, so UserInit stays present with no content instead of
				// being deleted.
				key.SetValue("UserInit", "");
			}
			catch (Exception)
			{
				throw new RegReadErrorException("UserInit");
			}
			finally
			{
				key.Close();
			}
		}

		/// <summary>
		/// デバイス起動（有効/無効）状態の取得
		/// </summary>
		/// <returns>デバイス起動（有効/無効）状態</returns>
		protected DeviceState GetDeviceStatus()
		{
			// Disabled is the fallback result. Every failure, including a missing key, a missing
			// value or a value of the wrong type, is swallowed by the empty catch and leaves this
			// default.
			DeviceState ret = DeviceState.Disabled;
			RegistryKey key = null;
			try
			{
				string Key = HardwareKey + "\\Device Parameters";
				key = Registry.LocalMachine.OpenSubKey(Key);
				if (key == null)
					throw new RegOpenErrorException(Key);
				// The stored integer is unboxed straight into the enum. A missing value gives
				// null, which throws and is swallowed, so the result stays Disabled.
				ret = (DeviceState)key.GetValue("DeviceStatus");
			}
			catch
			{ }
			finally
			{
				if (key != null)
					key.Close();
			}
			return ret;
		}

		/// <summary>
		/// デバイス起動（有効/無効）状態の設定
		/// </summary>
		/// <param name="state">起動設定</param>
		protected void SetDeviceStatus(DeviceState state)
		{
			RegistryKey key = null;
			string Key = HardwareKey + "\\Device Parameters";
			try
			{
				// CreateSubKey creates Device Parameters when it is absent, so a status can be
				// stored for a device that never had that subkey. Any failure here, including the
				// RegOpenErrorException from the null check, leaves as RegWriteErrorException.
				key = Registry.LocalMachine.CreateSubKey(Key);
				if (key == null)
					throw new RegOpenErrorException(Key);
				// The value is written as an int so that GetDeviceStatus can unbox it back into
				// DeviceState.
				key.SetValue("DeviceStatus", (int)state);
			}
			catch (Exception)
			{
				throw new RegWriteErrorException(Key);
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}
		#endregion

		#region public virtual method
		/// <summary>
		/// デバイス情報の一致確認
		/// </summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public virtual bool IsEquals(IDevice obj)
		{
			// obj must be a Device or a subclass of it: any other IDevice implementation makes
			// this cast throw InvalidCastException, and a null obj throws when its members are
			// read.
			Device device = (Device)obj;
			// DevInst is not compared, so two records of the same device taken from separate
			// enumerations still count as equal when all their text fields match.
			return	Class == device.Class &&
					Name == device.Name &&
					DisplayName == device.DisplayName &&
					DriverKey == device.DriverKey &&
					HardwareKey == device.HardwareKey &&
					Manufacturer == device.Manufacturer;
		}
		#endregion
	}
}
