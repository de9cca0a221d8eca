/*
 * Handles events and requests after the agent has been uninstalled from the system. A disconnect
 * clears context.Users and moves to Disconnected, an accept moves to Idle and a reject moves to
 * Rejected, each after logging. A repeated uninstall is ignored. Open requests fail with
 * E_SERIAL_OPEN_PORT_FALSE and writes with E_SERIAL_PORT_NOT_OPENED, while closes complete with no
 * error. Each request is completed through OnCompleted under the context lock.
 */
using System;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Agentオブジェクトがシステムから登録解除された状態
    /// </summary>
    internal class UninstalledState : SerialAgentStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Serialエージェントコンテキスト</param>
        public UninstalledState(SerialUsbAgentContext context)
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
                return SerialAgentStatus.Uninstalled;
            }
        }

        /// <summary>
        /// ステート名の取得
        /// </summary>
        public override string StateName
        {
            get
            {
                return typeof(UninstalledState).Name;
            }
        }
        /// <summary>
        /// 登録解除イベント封、Agent状態をUninstaledに変更する
        /// </summary>
        public override void OnUninstalled()
        {
            // 既にAgent状態はUninstaledの為、イベント処理を実行しない
        }

        /// <summary>
        /// 切断イベント封、Agent状態をDisconnectedに変更する
        /// </summary>
        public override void OnDisconnected()
        {
            // This is the only handler in this state that clears Users, so no client Guid carries
            // over into Disconnected.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Disconnected);

                    // クライアントリストをクリア
                    context.Users.Clear();

                    // 状態を遷移する
                    context.MoveNextState(typeof(DisconnectedState).Name);
                }
                catch (SerialException ex)
                {
                    // A failure is stored, not rethrown.
                    context.Error = ex;
                }
                catch (Exception ex)
                {
                    // Any other exception is wrapped as E_CANNOT_IDENTIFICATION_ERROR, with the
                    // original passed along.
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_CANNOT_IDENTIFICATION_ERROR
                        , ex);
                }
            }
        }

        /// <summary>
        /// 受付けイベント、現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnAccepted()
        {
            // Accept goes straight to Idle without passing through Disconnected, so clients can
            // open the port again.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Accepted);

                    // 状態を遷移する
                    context.MoveNextState(typeof(IdleState).Name);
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
        /// 拒否エベント封、現在の状態->Rejected
        /// </summary>
        public override void OnRejected()
        {
            // Reject moves to Rejected, where opens and writes stay refused.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Rejected);

                    // 状態を遷移する
                    context.MoveNextState(typeof(RejectedState).Name);
                }
                catch (SerialException ex)
                {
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
        /// Openリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnOpen(SerialAsyncResult args)
        {
            lock (context.SyncRoot)
            {
                // An uninstalled agent refuses every open. The bare catch and the finally keep
                // OnCompleted running even if setting the error throws.
                try
                {
                    // session開けエラー処理　送信元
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
                    // 処理完了のデリゲート呼出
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
            // A close completes at once with no error and no port action.
            lock (context.SyncRoot)
            {
                // 処理完了のデリゲート呼出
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
                // Every write is refused with E_SERIAL_PORT_NOT_OPENED, and the request is still
                // completed in the finally.
                try
                {
                    // REQ .Write 送信元にエラー通知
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
                    // 処理完了のデリゲート呼出
                    // call the delegate for processing 
                    args.OnCompleted();
                }
            }
        }
    }
}
