/*
 * Handles events and requests after the agent has been accepted but while no client holds the port
 * open. Uninstall and disconnect events log and move to Uninstalled or Disconnected, while
 * repeated accept and reject events are ignored. An open request checks the client and the
 * protocol, copies the serial parameters onto the shared connection and opens it. It then records
 * the client's Guid in context.Users and moves to the Opened state. A close completes with no
 * action, and writes fail with a not-opened error; each request handler completes through
 * OnCompleted under the context lock.
 */
using System;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Agentが受付け済みでポートクローズ状態
    /// </summary>
    internal class IdleState : SerialAgentStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Serialエージェントコンテキスト</param>
        public IdleState(SerialUsbAgentContext context)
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
                return SerialAgentStatus.Idle;
            }
        }

        /// <summary>
        /// ステート名の取得
        /// </summary>
        public override string StateName
        {
            get
            {
                return typeof(IdleState).Name;
            }
        }

        /// <summary>
        /// 登録解除イベント封、Agent状態をUnInstaｌｌedに変更する
        /// </summary>
        public override void OnUninstalled()
        {
            // Unlike the Opened state, this handler clears no user list and closes no port; it
            // only logs and makes the transition.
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
                    // A failure is stored in context.Error and not rethrown, so the event's caller
                    // sees no exception.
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
        /// 切断イベント封、Agent状態をDisconnectedに変更する
        /// </summary>
        public override void OnDisconnected()
        {
            // Disconnect moves to Disconnected, where later opens fail until an accept event
            // brings the agent back to Idle.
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
        /// 受付けイベント、現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnAccepted()
        {
            // 既に受付け済みの為、何もしない
            // Do nothing.
        }

        /// <summary>
        /// 拒否エベント封、現在の状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnRejected()
        {
            // 状態変化なしの為、イベント処理を実行しない
        }

        /// <summary>
        /// Openリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnOpen(SerialAsyncResult args)
        {
            lock (context.SyncRoot)
            {
                // The outer try/finally only guarantees that OnCompleted runs. The inner try turns
                // every failure into an error on the response, and a successful open leaves the
                // response error unset here.
                try
                {
                    // ログの出力
                    try
                    {
                        // This line is logged before any check, so a refused open still leaves it
                        // in the trace.
                        Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Opend);

                        // get agent client value form context
                        if (context.Users.Contains(args.Guid))
                        {
                            // if agent client has been opened , give message and do nothing
                            // メッセージ出力　既にOpen済
                            Logger.AgentTrace.TraceInformation(AgentResources.IDS_E_Serial_AlreadyPortOpened);
                            // A client Guid already in Users is refused with
                            // E_SERIAL_PORT_ALREADY_OPENED, so one client cannot be counted twice.
                            // The throw is caught by the SerialException handler below.
                            throw new SerialException(
                                (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                                (uint)SerialErrorCodes.E_SERIAL_PORT_ALREADY_OPENED,
                                AgentResources.IDS_E_Serial_AlreadyPortOpened);
                        }

                        // A port that is already open under a different protocol name is refused.
                        // Example: with the port open for protocol X, a request naming Y gets
                        // E_SERIAL_USED_OTHER_PROTOCOL, while a closed port or the same name
                        // passes.
                        if (context.Connection.IsOpen && (context.ConnectionName != args.Protocol))
                        {
                            // if current connection have been used other protocol alert exception
                            // 他のプロトコルで使われているエラー
                            Logger.AgentTrace.TraceInformation(AgentResources.IDS_E_Serial_UsedOtherProtocol);
                            throw new SerialException(
                                (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                                (uint)SerialErrorCodes.E_SERIAL_USED_OTHER_PROTOCOL,
                                AgentResources.IDS_E_Serial_UsedOtherProtocol);
                        }
                        // The protocol name is recorded before Open is called, so it holds the
                        // requested name even if Open then throws. The Opened state compares later
                        // opens against this value.
                        context.ConnectionName = args.Protocol;

                        // set the values of protocol
                        context.Connection.BaudRate = args.Param.BaudRate;
                        // Baud rate, parity, data bits and stop bits are copied from the request
                        // before Open, so the port opens with them. The Guid is added only after
                        // Open returns, so a failed Open leaves no client recorded and the state
                        // in Idle.
                        context.Connection.Parity = args.Param.Parity;
                        context.Connection.DataBits = args.Param.DataBits;
                        context.Connection.StopBits = args.Param.StopBits;

                        // try to open current connection
                        context.Connection.Open();

                        // record the client
                        context.Users.Add(args.Guid);

                        // 状態を遷移する
                        context.MoveNextState(typeof(OpenedState).Name);
                    }
                    catch (SerialException ex)
                    {
                        // Refusals, and SerialExceptions raised by the connection, reach the
                        // client unchanged through both context.Error and the response.
                        context.Error = ex;
                        args.Response.Error = context.Error.ErrorInfo;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, for example one thrown by Open, is reported as
                        // E_SERIAL_OPEN_PORT_FALSE, with the original exception passed along.
                        context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                        (uint)SerialErrorCodes.E_SERIAL_OPEN_PORT_FALSE,
                        ex);
                        args.Response.Error = context.Error.ErrorInfo;
                    }
                }
                finally
                {
                    // 処理完了時のデリゲート呼出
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
            // A close in Idle closes nothing and completes at once with no error.
            lock (context.SyncRoot)
            {
                // 処理完了時のデリゲート呼出
                args.OnCompleted();
            }
        }

        /// <summary>
        /// Writeリクエスト処理
        /// </summary>
        /// <param name="args">処理に必要な非同期情報</param>
        public override void OnRequest(SerialAsyncResult args)
        {
            //コンテキストの排他処理
            lock (context.SyncRoot)
            {
                // Every write in Idle fails with E_SERIAL_PORT_NOT_OPENED. The bare catch and the
                // finally make sure OnCompleted still runs.
                try
                {
                    // if current connection don't be opend, report error
                    // E_SERIAL_PORT_NOT_OPENED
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
                    args.OnCompleted();
                }
            }
        }
    }
}
