using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
	/// <summary class="summarytypography">
	/// USBデバイス状態変更通知メッセージを表します。
	/// </summary>
	public class UsbDeviceChangeMessage : MessageBase, IMessage
	{
		/// <summary class="summarytypography">
		/// USBデバイスの変更を低レベルAPIから受け取った時の種類を取得します。
		/// </summary>
		public int EventType { get; private set; }

		/// <summary class="summarytypography">
		///  USBデバイス状態変更通知メッセージに格納された引数のコレクションを取得
		///  します。
		/// </summary>
		public object[] Args { get; private set; }

		/// <summary class="summarytypography">
		/// UsbDeviceChangeMessage クラスのインスタンスを初期化します。
		/// </summary>
		public UsbDeviceChangeMessage(UsbEventType type, string hardwareKey)
		{
			this.EventType = (int)type;
			this.Args = new Object[] {hardwareKey};
		}
	}
}
