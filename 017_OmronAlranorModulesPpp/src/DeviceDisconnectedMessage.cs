/*
 * Wraps the DeviceDisconnected agent event as a message with no arguments. It derives from
 * AsyncMessageBase with a MessageAsyncResult built from two nulls, and it implements IMessage
 * explicitly, so EventType and Args are reachable only through an IMessage reference.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// 
    /// </summary>
    public class DeviceDisconnectedMessage : AsyncMessageBase, IMessage
    {

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.DeviceDisconnectedMessage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DeviceDisconnectedMessage()
            : base(new MessageAsyncResult(null, null))
        {
        }

        #region IMessage メンバ

        int IMessage.EventType
        {
            get
            {
                return (int)AgentEventType.DeviceDisconnected;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                // 引数を使用しない(nullを返す)
                return null;
            }
        }

        #endregion Message の実装
    }
}
