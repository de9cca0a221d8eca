///////////////////////////////////////////////////////////////////////////////
//
//	Product.cs
//
///////////////////////////////////////////////////////////////////////////////

using System;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.Device
{
	/// <summary>
	/// 製品情報基底クラス
	/// </summary>
	public class Product : IProduct
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="hardwareKey">ハードウェアキー</param>
		/// <param name="defaultName">デフォルト名</param>
		public Product(string hardwareKey, string defaultName)
		{
			// Every product value comes from the device's Device Parameters subkey, and each one
			// is optional.
			RegistryKey key = null;
			try
			{
				string Key = hardwareKey + "\\Device Parameters";
				key = Registry.LocalMachine.OpenSubKey(Key);
				// A missing key throws RegOpenErrorException, but the empty catch swallows it at
				// once. All properties then stay null and Name falls back to defaultName. A value
				// of a non-string type also stops the reading, leaving the remaining properties
				// null.
				if (key == null)
					throw new RegOpenErrorException(Key);
				Name = (string)key.GetValue("Product");
				Number = (string)key.GetValue("SerialNumber");
				Type = (string)key.GetValue("DeviceType");
				FirmwareVersion = (string)key.GetValue("FirmwareVersion");
				LotNumber = (string)key.GetValue("LotNumber");
				DeviceInfo = (string)key.GetValue("DeviceInfo");
			}
			catch (Exception)
			{ }
			finally
			{
				// Because this runs in finally, Name always gets the fallback when the Product
				// value is missing, empty or unreadable.
				if (string.IsNullOrEmpty(Name))
					Name = defaultName;
				if (key != null)
					key.Close();
			}
		}

		#region public const
		/// <summary>
		/// 製品名
		/// </summary>
		public virtual string Name { get; private set; }
		/// <summary>
		/// シリアル番号
		/// </summary>
		public virtual string Number { get; private set; }
		/// <summary>
		/// タイプ
		/// </summary>
		public virtual string Type { get; private set; }
		/// <summary>
		/// Firmwareバージョン
		/// </summary>
		public virtual string FirmwareVersion { get; private set; }
		/// <summary>
		/// Lot番号
		/// </summary>
		public virtual string LotNumber { get; private set; }
		/// <summary>
		/// デバイス情報
		/// </summary>
		public virtual string DeviceInfo { get; private set; }

		#endregion

		/// <summary>
		/// 製品情報の一致確認
		/// </summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public virtual bool IsEquals(IProduct obj)
		{
			// obj must be a Product or a subclass of it; any other IProduct makes this cast throw.
			// String equality treats two null fields as equal, so two products read from missing
			// keys compare equal.
			Product product = (Product)obj;
			return	Name == product.Name &&
					Number == product.Number &&
					Type == product.Type &&
					FirmwareVersion == product.FirmwareVersion &&
					LotNumber == product.LotNumber &&
					DeviceInfo == product.DeviceInfo;
		}
	}
}
