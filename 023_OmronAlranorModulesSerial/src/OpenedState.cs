/*
 * Handles events and requests while the shared serial connection is open, keeping context.Users as
 * the set of client Guids that currently hold it. A further open with the same protocol name only
 * adds its client and rewrites the port parameters. Each close removes its own client, and the
 * close that empties the list shuts the port and moves to Idle. A write from a listed client is
 * passed to Connection.Request, after one reopen attempt if the port is found closed. Uninstall
 * and disconnect clear the users, close the port and move to Uninstalled or Disconnected, while
 * accept and reject are ignored.
 */
using System;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Agentがポートオープン状態
    /// </summary>
    internal class OpenedState : SerialAgentStateBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Serialエージェントコンテキスト</param>
        public OpenedState(SerialUsbAgentContext context)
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
                return SerialAgentStatus.Opened;
            }
        }

        /// <summary>
        /// ステート名の取得
        /// </summary>
        public override string StateName
        {
            get
            {
                return typeof(OpenedState).Name;
            }
        }

        /// <summary>
        /// 登録解除イベント封、Agent状態をUninstaledに変更する
        /// </summary>
        public override void OnUninstalled()
        {
            // Users is cleared before the port is closed, so clients are dropped even if Close
            // throws. In that case the transition is skipped, and the agent stays in Opened with
            // an empty list.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Uninstalled);

                    // クライアントリストをクリア
                    context.Users.Clear();

                    // the connection has been opened, close it
                    context.Connection.Close();

                    // 状態を遷移する
                    context.MoveNextState(typeof(UninstalledState).Name);
                }
                catch (SerialException ex)
                {
                    // A failure is stored, not rethrown, and the caller of the event sees no
                    // exception.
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
        /// 切断イベント封、Agent状態をDisconnectedに変更する
        /// </summary>
        public override void OnDisconnected()
        {
            // This handler does the same teardown as uninstall but ends in Disconnected. Every
            // client loses its registration, so its writes are refused until it opens again.
            lock (context.SyncRoot)
            {
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Disconnected);

                    // クライアントリストをクリア
                    context.Users.Clear();

                    // the connection has been opened, close it
                    context.Connection.Close();

                    // 状態を遷移する
                    context.MoveNextState(typeof(DisconnectedState).Name);
                }
                catch (SerialException ex)
                {
                    // A SerialException raised during the teardown is stored as is.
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
        /// 受付けイベント、Agent状態は現在の所状態から遷移可能な状態へ遷移
        /// </summary>
        public override void OnAccepted()
        {
            // 既に受付け済みの為、何もしない
            // Do nothing.
        }

        /// <summary>
        /// 拒否エベント封、Agent状態は現在の所状態から遷移可能な状態へ遷移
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

                // Joins another client to the port that is already open. The port is not reopened
                // and no transition is made.
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Opend);

                    // まだオープンされているかどうかをチェックする。
                    // サーバコンテキストからclient 値を取る場合
                    if (context.Users.Contains(args.Guid))
                    {
                        // クライアント単位でログを出力
                        Logger.AgentTrace.TraceInformation(AgentResources.IDS_E_Serial_AlreadyPortOpened);
                        // エラーにする、
                        throw new SerialException(
                            (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                            (uint)SerialErrorCodes.E_SERIAL_PORT_ALREADY_OPENED,
                            AgentResources.IDS_E_Serial_AlreadyPortOpened);
                    }

                    // Only clients asking for the protocol name recorded by the first open may
                    // join. Example: with the port open for X, a request for Y fails with
                    // E_SERIAL_USED_OTHER_PROTOCOL, while another client asking for X is added. If
                    // IsOpen is false, the check is skipped and the client is added anyway.
                    if (context.Connection.IsOpen && (context.ConnectionName != args.Protocol))
                    {
                        // クライアント単位でログを出力
                        // エラーにする
                        Logger.AgentTrace.TraceInformation(AgentResources.IDS_E_Serial_UsedOtherProtocol);
                        throw new SerialException(
                            (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                            (uint)SerialErrorCodes.E_SERIAL_USED_OTHER_PROTOCOL,
                            AgentResources.IDS_E_Serial_UsedOtherProtocol);
                    }

                    // The new request's parameters overwrite the values that earlier openers set
                    // on the shared connection object, which stays open.
                    context.Connection.BaudRate = args.Param.BaudRate;
                    context.Connection.Parity = args.Param.Parity;
                    context.Connection.DataBits = args.Param.DataBits;
                    context.Connection.StopBits = args.Param.StopBits;

                    // クライアントリストに追加
                    context.Users.Add(args.Guid);
                }
                catch (SerialException ex)
                {
                    // Refusals go back to the requesting client only; clients already listed are
                    // unaffected.
                    context.Error = ex;
                    args.Response.Error = context.Error.ErrorInfo;
                }
                catch (Exception ex)
                {
                    // Any unexpected failure is reported as an open failure with the original
                    // exception passed along.
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                        (uint)SerialErrorCodes.E_SERIAL_OPEN_PORT_FALSE,
                        ex);
                    args.Response.Error = context.Error.ErrorInfo;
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
            lock (context.SyncRoot)
            {
                // Closes are counted per client. With Users {A, B}, closing B leaves {A} and the
                // port open; closing A then empties the list, closes the port and moves to Idle. A
                // Guid that is not listed is ignored, and its request completes with no error.
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Closed);

                    // まだオープンされているかどうかをチェックする。
                    // check wheher opend or not.
                    if (context.Users.Contains(args.Guid))
                    {
                        // リスト中にguidが存在する場合、リストからguidを外す
                        context.Users.Remove(args.Guid);

                        // clientリストが空の場合、COMをClose
                        if (context.Users.Count == 0)
                        {
                            // If the list empties but the port is no longer open, nothing is
                            // closed and the state stays Opened.
                            if (context.Connection.IsOpen)
                            {
                                context.Connection.Close();
                                // 状態を遷移する
                                context.MoveNextState(typeof(IdleState).Name);
                            }
                        }
                    }
                }
                catch (SerialException ex)
                {
                    // A SerialException thrown by Close or by the transition is returned to the
                    // closing client.
                    context.Error = ex;
                    args.Response.Error = context.Error.ErrorInfo;
                }
                catch (Exception ex)
                {
                    //例外をクローズエラーで通知する
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_SERIAL_CLOSE_PORT_FALSE
                        , ex);
                    // Other failures are reported with the E_SERIAL_CLOSE_PORT_FALSE code.
                    args.Response.Error = context.Error.ErrorInfo;
                }
                finally
                {
                    // 処理完了のデリゲート呼出
                    args.OnCompleted();
                }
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
                // This handler has no finally. OnCompleted is called explicitly on the refusal and
                // error paths, and on the success path the request is handed to Connection.Request
                // without being completed here.
                try
                {
                    // ログの出力
                    Logger.AgentTrace.TraceInformation("[" + context.TargetDevice.ComPort + "] : " + AgentResources.IDS_Event_Agent_Write);

                    // まだオープンされているかどうかをチェックする。
                    // 異常処理
                    if (!context.Users.Contains(args.Guid))
                    {
                        // クライアント単位でログを出力
                        Logger.AgentTrace.TraceInformation(AgentResources.IDS_E_Serial_PortNotOpened);
                        // A client that never opened, or that has already closed, is refused with
                        // E_SERIAL_PORT_NOT_OPENED even though the port is open for others.
                        context.Error = new SerialException(
                            (uint)ErrorGroup.SERIAL_GROUP_NO_NAME,
                            (uint)SerialErrorCodes.E_SERIAL_PORT_NOT_OPENED,
                            AgentResources.IDS_E_Serial_PortNotOpened);
                        args.Response.Error = context.Error.ErrorInfo;
                        // 処理完了の処理のデリゲート呼出
                        args.OnCompleted();
                    }
                    else
                    {
                        // 書きに行く時に、comを見てみる
                        // 途中でCOMポートが外した場合は、一回試して見る
                        if (!context.Connection.IsOpen)
                        {
                            // The port was found closed while clients are still listed, so it is
                            // closed and reopened once with its current parameters. If Open
                            // throws, the catch below reports the failure and the write is not
                            // sent.
                            context.Connection.Close();
                            context.Connection.Open();
                        }
                        // The request reaches the connection only after the client check and the
                        // open check have passed.
                        context.Connection.Request(args);
                    }
                }
                catch (SerialException ex)
                {
                    // A SerialException from reopening or sending keeps its own code.
                    context.Error = ex;
                    args.Response.Error = context.Error.ErrorInfo;
                    // 処理完了時のデリゲート呼出
                    args.OnCompleted();
                }
                catch (Exception ex)
                {
                    //例外を書き込みエラーで通知する
                    context.Error = new SerialException(
                        (uint)ErrorGroup.SERIAL_GROUP_NO_NAME
                        , (uint)SerialErrorCodes.E_SERIAL_WRITE_FALSE
                        , ex);
                    // Non-serial failures become E_SERIAL_WRITE_FALSE, and the request is
                    // completed here because no finally does it.
                    args.Response.Error = context.Error.ErrorInfo;
                    // 処理完了時のデリゲート呼出
                    args.OnCompleted();
                }
            }
        }
    }
}
