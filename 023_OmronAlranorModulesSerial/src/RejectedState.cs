/*
 * Handles events and requests for an agent whose device was rejected. Only uninstall and
 * disconnect change the state, to Uninstalled or Disconnected, after logging. Repeated accept and
 * reject events are ignored, so an accept does not lead out of Rejected. Open requests fail with
 * E_SERIAL_OPEN_PORT_FALSE and writes with E_SERIAL_PORT_NOT_OPENED, while closes complete with no
 * error. Each request is completed through OnCompleted under the context lock.
 */
using System;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Agentが拒否状態
    /// </summary>
    internal class RejectedState : SerialAgentStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Serialエージェントコンテキスト</param>
        public RejectedState(SerialUsbAgentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// 状態列挙値の取得
        /// </summary>
        public override SerialAgentStatus State
        {
            get
            {
                return SerialAgentStatus.Rejected;
            }
        }

        /// <summary>
        /// ステート名の取得
        /// </summary>
        public override string StateName
        {
            get
            {
                return typeof(RejectedState).Name;
            }
        }

        /// <summary>
        /// 登録解除イベント封、Agent状態をUnInstaｌｌedに変更する
        /// </summary>
        public override void OnUninstalled()
        {
            // Uninstall moves straight to Uninstalled; no user list or port is touched, because
            // this state's handlers never open the port.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Uninstalled);

                    // 状態を遷移する
                    context.MoveNextState(typeof(UninstalledState).Name);
                }
                catch (SerialException ex)
                {
                    // A failure is recorded only in context.Error.
                    context.Error = ex;
                }
                catch (Exception ex)
                {
                    // Any other exception is wrapped as E_CANNOT_IDENTIFICATION_ERROR.
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_CANNOT_IDENTIFICATION_ERROR
                        , ex);
                }
            }
        }

        /// <summary>
        /// 切断イベント封、Agent状態をDisconnectedに変更する
        /// </summary>
        public override void OnDisconnected()
        {
            // Disconnect leads to Disconnected, from which a later accept event moves the agent to
            // Idle.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Disconnected);

                    // 状態を遷移する
                    context.MoveNextState(typeof(DisconnectedState).Name);
                }
                catch (SerialException ex)
                {
                    // A SerialException from the transition is stored as is.
                    context.Error = ex;
                }
                catch (Exception ex)
                {
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_CANNOT_IDENTIFICATION_ERROR
                        , ex);
                }
            }
        }

        /// <summary>
        /// 受付けイベント、Agent状態は現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnAccepted()
        {
            // state will not changed
        }

        /// <summary>
        /// 拒否エベント封、Agent状態は現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnRejected()
        {
            // 拒否状態のまま変化なしの為、イベント処理を実行しない
            // Not execute , because just now it's state is rejected
        }

        /// <summary>
        /// Openリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnOpen(SerialAsyncResult args)
        {
            lock (context.SyncRoot)
            {
                // A rejected agent refuses every open. The finally calls OnCompleted even if
                // setting the error throws.
                try
                {
                    // 拒否状態の場合、オープンエラーを通知する
                    context.Error = new SerialException(
                            (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                            (uint)SerialErrorCodes.E_SERIAL_OPEN_PORT_FALSE,
                            AgentResources.IDS_E_Serial_PortOpeningError);
                    args.Response.Error = context.Error.ErrorInfo;
                }
                catch
                {
                    // Do nothing
                }
                finally
                {
                    // 処理完了時のデリゲート呼出
                    // 　拒否状態の際は、リクエストしたアプリケーションに処理が終了する
                    // call the delegate for processing 
                    args.OnCompleted();
                }

            }
        }

        /// <summary>
        /// Closeリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnClose(SerialAsyncResult args)
        {
            // A close has nothing to release here and completes with no error.
            lock (context.SyncRoot)
            {
                // 処理完了時のデリゲート呼出
                // 　拒否状態の際は、リクエストしたアプリケーションに処理が終了する
                // call the delegate for processing 
                args.OnCompleted();
            }

        }

        /// <summary>
        /// Writeリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnRequest(SerialAsyncResult args)
        {
            lock (context.SyncRoot)
            {
                // Every write is refused with E_SERIAL_PORT_NOT_OPENED, and the finally still
                // completes the request.
                try
                {
                    // 拒否状態の場合、ポート未オープンエラーを通知する
                    context.Error = new SerialException(
                            (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                            (uint)SerialErrorCodes.E_SERIAL_PORT_NOT_OPENED,
                            AgentResources.IDS_E_Serial_PortNotOpened);
                    args.Response.Error = context.Error.ErrorInfo;
                }
                catch
                {
                    // Do nothing
                }
                finally
                {
                    // 処理完了時のデリゲート呼出
                    // 　拒否状態の際は、リクエストしたアプリケーションに処理が終了する
                    // call the delegate for processing 
                    args.OnCompleted();
                }

            }
        }
    }
}
