/*
 * Builds the state machine for one USB serial agent. It creates one instance of each of the five
 * state classes, bound to this context, and registers them. It then maps event numbers 1 to 7 to
 * the handler method names that every state class overrides, and starts in Disconnected.
 */
using System.Collections.Generic;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// USBシリアル通信用SerialUsbAgentコンテキストクラス
    /// </summary>
    public class SerialUsbAgentContext : SerialAgentContextBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="group">エラーグループ名</param>
        /// <param name="device">デバイス情報オブジェクト</param>
        /// <param name="setting">サービス設定情報オブジェクト</param>
        public SerialUsbAgentContext(string group, IUsbDevice device, ServiceSettings setting)
            : base(group, device, setting)
        {
            // 有限状態オブジェクトリストの作成
            List<ISerialAgentState> statelist = new List<ISerialAgentState>
            {
                new UninstalledState(this),     // 登録解除状態
                new DisconnectedState(this),    // 切断状態
                new RejectedState(this),        // エージェントオブジェクト受付け拒否状態
                new IdleState(this),            // 受付け済みのPortClosed状態
                new OpenedState(this)           // PortOpened状態
            };

            // 有限状態オブジェクトリストの登録
            AddAgentState(statelist.ToArray());


            // イベントハンドラの登録
            AddEventHandler(1, "OnUninstalled");    // 登録解除
            AddEventHandler(2, "OnDisconnected");   // 切断
            AddEventHandler(3, "OnAccepted");       // 受付け
            AddEventHandler(4, "OnRejected");       // 拒否
            // Numbers 5 to 7 are client requests whose handlers take a SerialAsyncResult, while 1
            // to 4 are device events with no arguments.
            AddEventHandler(5, "OnOpen");           // Open開始
            AddEventHandler(6, "OnClose");          // Close開始
            AddEventHandler(7, "OnRequest");        // リクエスト処理

            // 最初の状態をセットする
            SetInitialState(typeof(DisconnectedState).Name);
        }
    }
}
