/*
 * Carries an AutoIpError from the address request thread to the agent as an AutoIPFailed event
 * whose only argument is that error.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// Autoip失敗を表現するメッセージクラス
	/// </summary>
	public class AutoIPFailedMessage : MessageBase, IMessage
	{
		AutoIpError mError;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="err"></param>
		public AutoIPFailedMessage(AutoIpError err)
		{
			this.mError = err;
		}


		public int EventType
		{
			get
			{
				return (int)AutoIpEventType.AutoIPFailed;
			}
		}

		public object[] Args
		{
			get
			{
				// Args has one element, the error, which the receiver reads at index 0.
				object[] ret = new object[1];
				ret[0] = mError;
				return ret;
			}
		}

        public override void Dispose(bool disposing)
        {
            AutoIpLogger.MessageTrace.Trace("AutoIPFailedMessage.Dispose()");
            base.Dispose(disposing);
        }

	}
}
