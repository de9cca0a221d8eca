using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// SerialUsbAgentクラス
    /// </summary>
    public class SerialUsbAgent : SerialAgentBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">エージェントコンテキストオブジェクト</param>
        public SerialUsbAgent(AgentContextBase<ISerialAgentState> context)
            : base(context)
        {
        }

        /// <summary>
        /// インスタンスの生成
        /// </summary>
        /// <param name="group">エラーグループ名</param>
        /// <param name="device">デバイス情報オブジェクト</param>
        /// <param name="setting">サービス設定情報オブジェクト</param>
        /// <returns>SerialUsbAgentオブジェクト</returns>
        public static ISerialAgent CreateInstance(string group, IUsbDevice device, ServiceSettings setting)
        {
            // Builds the context first; that context builds all five states and starts in
            // DisconnectedState.
            return new SerialUsbAgent(new SerialUsbAgentContext(group, device, setting));
        }
    }
}
