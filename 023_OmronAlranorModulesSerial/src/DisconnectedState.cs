/*
 * Handles the agent's events and client requests while the target device is disconnected. It is
 * one of the state objects that the context switches between with MoveNextState. Uninstall, accept
 * and reject events log the event for the device's COM port, then move the context to the
 * Uninstalled, Idle or Rejected state; a repeated disconnect only logs. Open and write requests
 * are answered with an error placed in both context.Error and the response. Close requests
 * complete with no error, and each request is completed through OnCompleted while the context lock
 * is held.
 */
using System;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Agentオブジェクトがデバイスから切断された状態
    /// </summary>
    internal class DisconnectedState : SerialAgentStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Serialエージェントコンテキスト</param>
        public DisconnectedState(SerialUsbAgentContext context)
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
                return SerialAgentStatus.Disconnected;
            }
        }

        /// <summary>
        /// ステート名の取得
        /// </summary>
        public override string StateName
        {
            get
            {
                // Returns the same type-name string that the state classes pass to MoveNextState
                // and that the context passes to SetInitialState.
                return typeof(DisconnectedState).Name;
            }
        }

        /// <summary>
        /// 登録解除イベント封、Agent状態をUninstastedに変更する
        /// </summary>
        public override void OnUninstalled()
        {
            // Locking SyncRoot serializes this transition with the request handlers of the states,
            // which lock the same object.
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
                    // A SerialException from logging or from the transition is stored unchanged
                    // and nothing is rethrown, so the event's caller learns of a failure only
                    // through context.Error.
                    context.Error = ex;
                }
                catch (Exception ex)
                {
                    // Any other exception is wrapped in a SerialException with the
                    // E_CANNOT_IDENTIFICATION_ERROR code, and the original exception is passed to
                    // its constructor.
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_CANNOT_IDENTIFICATION_ERROR
                        , ex);
                }
            }
        }

        /// <summary>
        /// 切断イベント封、Agent状態をDisconnectedにする- >log通知のみ
        /// </summary>
        public override void OnDisconnected()
        {
            // ログの出力
            try
            {
                // The agent is already disconnected, so the event is only logged and the state is
                // left as it is. The message has the form "[<ComPort>] : <event text>".
                Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Disconnected);
            }
            catch (Exception ex)
            {
                context.Error = new SerialException(
                    (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                    , (uint)SerialErrorCodes.E_CANNOT_IDENTIFICATION_ERROR
                    , ex);
            }
        }

        /// <summary>
        /// 受付けイベント、現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnAccepted()
        {
            // Acceptance moves the agent to Idle, which is the state from which a client open can
            // open the port.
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
            // Rejection moves the agent to Rejected, where open and write requests keep failing.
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
            // With no device, the open is refused with E_SERIAL_OPEN_PORT_FALSE. The bare catch
            // swallows any failure while the error is being built, so the finally still calls
            // OnCompleted.
            lock (context.SyncRoot)
            {
                try
                {
                    // open session error process to source
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                        (uint)SerialErrorCodes.E_SERIAL_OPEN_PORT_FALSE,
                        AgentResources.IDS_E_Serial_PortOpeningError);
                    args.Response.Error = context.Error.ErrorInfo;

                }
                catch
                {
                    // do nothing
                }
                finally
                {
                    // 処理完了のデリゲート呼出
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
            // A close here has nothing to release. It completes at once with no error set, and the
            // user list is left untouched.
            lock (context.SyncRoot)
            {
                // 処理完了のデリゲート呼出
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
                // Writes fail with E_SERIAL_PORT_NOT_OPENED, the same code the Opened state gives
                // a client that never opened. The finally completes the request even if setting
                // the error throws.
                try
                {
                    // REQ .Write, report error to the requester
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
                    args.OnCompleted();
                }
            }
        }
    }
}
