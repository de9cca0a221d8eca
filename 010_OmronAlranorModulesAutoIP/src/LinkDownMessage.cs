/*
 * Carries a link-down event to the agent, with the isMoratrium flag as its only argument.
 * LinkUpMediaSenseState sets the flag true when it moves to the moratorium state.
 */
using Omron.Alranor.Modules.ServiceFrameworks;


namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// LinkDown通知メッセージを表現するメッセージクラス
	/// </summary>
	public class LinkDownMessage : MessageBase, IMessage
	{
		private bool mIsMoratrium;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="isMoratrium">バーチャルアドアプタの場合あつtrue、物理アドアプタの場合はfalse</param>
		public LinkDownMessage(bool isMoratrium)
		{
			mIsMoratrium = isMoratrium;
		}


		/// <summary>
		/// EventType and Args are implemented explicitly, so they can be reached only through
		/// IMessage.
		/// </summary>
		int IMessage.EventType
		{
			get
			{
				return (int)AutoIpEventType.LinkDown;
			}
		}

		object[] IMessage.Args
		{
			get
			{
				object[] ret = new object[1];
				ret[0] = mIsMoratrium;
				return ret;
			}
		}

        public override void Dispose(bool disposing)
        {
            AutoIpLogger.MessageTrace.Trace("LinkDownMessage.Dispose()");
            base.Dispose(disposing);
        }

	}
}
