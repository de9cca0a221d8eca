/*
 * A message with a constant EventType and a null Args, so it carries nothing but its type for
 * consumers that dispatch IMessage instances by EventType.
 */
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>電源復帰イベントを表すメッセージです。</summary>
    public class ResumePowerEventMessage : MessageBase, IMessage
    {
        /// <summary>メッセージの種別を識別するID。</summary>
        public int EventType
        {
            get { return 262; }
        }
        
        /// <summary>メッセージ毎に定められた特定の引数</summary>
        public object[] Args
        {
            get
            {
                return null;
            }
        }
    }
}
