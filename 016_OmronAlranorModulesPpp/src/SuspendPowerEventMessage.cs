/*
 * Carries a suspend request through event dispatch. Its event type is the SUSPEND code, which the
 * agent manager context maps to the parameterless OnSuspend, so Args returns null.
 */
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// ユーザ操作によるサスペンド要求受信通知の実装をするクラス
    /// </summary>
    public class SuspendPowerEventMessage : MessageBase, IMessage
    {
        /// <summary>
        /// イベントタイプを返します。
        /// </summary>
        public int EventType
        {
            get { return (int)Event.SUSPEND; }

        }
        /// <summary>
        /// サスペンド要求受信通知(WM_POWERBROADCAST/PBT_APMQUERYSUSPEND)です。
        /// 引数はありません。
        /// </summary>
        public object[] Args
        {
            get { return null; }
        }

        /// <summary>
        /// SuspendPowerEventMessageクラスのインスタンスを生成します。
        /// </summary>
        public SuspendPowerEventMessage()
            : base()
        {
        }
    }
}
