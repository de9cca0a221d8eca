using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
	/// <summary class="summarytypography">
	/// 電源変更を通知するメッセージを表します。
	/// </summary>
	public class PowerEventMessage : MessageBase, IMessage
	{

		/// <summary class="summarytypography">
		/// 電源変更の種類を取得します。
		/// </summary>
		public int EventType { get; private set; }

		/// <summary class="summarytypography">
		/// 電源変更状態通知メッセージに格納された引数のコレクションを取得します。
		/// </summary>
		public object[] Args { get; private set; }

		/// <summary class="summarytypography">
		/// PowerEventMessage クラスのインスタンスを初期化します。
		/// </summary>
		public PowerEventMessage(UsbEventType type)
		{
			this.EventType = (int)type;
			this.Args = null;
		}
	}
}
