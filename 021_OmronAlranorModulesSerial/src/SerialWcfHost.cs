/*
 * Serves the serial module's WCF operations: queries about agents, serial parameter changes, and
 * asynchronous Open, Close and Request calls. Each Begin method packs its arguments into a
 * SerialAsyncResult, posts the matching message to the named agent and returns at once. The End
 * method waits for that result to complete, copies its response, records any error on the agent
 * and disposes the result. Agents are found by name in the shared AgentList through GetAgent,
 * which raises a FaultException for a null or unknown name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.Tracing.CustomTrace;
using System.Linq;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// PerCall: WCF builds a new instance for every call and disposes it afterwards, so no
    /// per-client state is kept in instance fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    internal class SerialWcfHost : ISerialWcfHost, IKeepAliveService, IDisposable
    {
        // オブジェクトロック制御用
        private readonly object locker = new object();

        #region < IKeepAliveService >
        /// <summary>
        /// KeepAlive
        /// </summary>
        public void KeepAlive()
        {
        }
        #endregion < IKeepAliveService >

        #region < IWcfHost >
        /// <summary>
        /// エージェントが存在するかを取得する。
        /// </summary>
        /// <param name="agentName">エージェント名</param>
        /// <returns></returns>		
        public bool IsExistAgent(string agentName)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] IsExistAgent() called.");

            bool result;
            lock (locker)
            {
                result = GetAgent(agentName) != null;
            }
            return result;
        }
        /// <summary>
        /// ホストに生存しているエージェントを取得する。
        /// </summary>
        /// <param name="group"></param>
        /// <param name="all"></param>
        /// <returns></returns>		
        public string[] GetAgentNames(string group, bool all)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] GetAgentNames() called.");

            string[] agents;
            lock (locker)
            {
                // 引数チェック
                if (group == null)
                {
                    // A null group is rejected with the same argument-null fault code, 4097, that
                    // GetAgent uses for a null agent name.
                    throw new FaultException<ErrorInformation>(new ErrorInformation(0, 4097, Resources.IDS_E_WcfHost_ArgumentNull));
                }

                List<string> names = new List<string>();
                // Keeps only agents whose Group equals the requested one; an unknown group yields
                // an empty array, not a fault.
                foreach (ISerialAgent agent in AgentList.Values.Where(agent => agent.Group == group))
                {
                    // With all false, only accepted agents (Idle or Opened) are listed;
                    // with all true, every agent in the group is listed whatever its state.
                    if ((all) || (agent.Status == SerialAgentStatus.Idle) || (agent.Status == SerialAgentStatus.Opened))
                    {
                        names.Add(agent.AgentName);
                    }
                }

                // Copied to an array inside the lock, so the caller gets a snapshot that later
                // changes to the agent list do not alter.
                agents = names.ToArray();
            }
            return agents;
        }

        /// <summary>
        /// エラーを取得する。
        /// </summary>
        /// <returns></returns>
        public ErrorInformation GetError()
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] GetError() called.");

            ErrorInformation info;
            lock (locker)
            {
                // Reports the service-wide error held by ServiceMain, not any agent's error; null
                // means no error is set.
                info = (ServiceMain.Error != null) ? ServiceMain.Error.ErrorInfo : null;
            }
            return info;
        }

        public AgentInformation GetAgentInformation(string agentName, Guid guid)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] GetAgentInformation() called.");

            AgentInformation info;
            lock (locker)
            {
                // Pairs the named agent with the caller's Guid; an unknown name faults in GetAgent
                // before the object is built.
                info = new AgentInformation(GetAgent(agentName), guid);
            }
            return info;
        }

        public SerialAgentStatus GetAgentStatus(string agentName)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] GetAgentStatus() called. AgentName=" + agentName);

            SerialAgentStatus status;
            lock (locker)
            {
                ISerialAgent agent = GetAgent(agentName);
                // Falls back to the enum's zero value when no agent is returned.
                status = (agent != null) ? agent.Status : 0;
            }
            return status;
        }

        /// <summary>
        /// エージェントがオープンしているかを取得する。
        /// </summary>
        /// <param name="guid">ユーザ識別子</param>
        /// <returns></returns>		
        public bool IsOpen(string agentName, Guid guid)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] IsOpen() called.");

            bool result;
            lock (locker)
            {
                ISerialAgent agent = GetAgent(agentName);
                // True only when the agent exists and lists this caller's Guid among its users.
                result = (agent != null) && (agent.Users.Contains(guid));
            }
            return result;
        }

        /// <summary>
        /// シリアルパラメータを設定する。
        /// </summary>
        /// <param name="param">シリアルパラメータ</param>
        /// <returns></returns>		
        public bool SetSerialParameter(string agentName, SerialParameter param)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] SetSerialParameter() called.");

            bool result;
            lock (locker)
            {
                ISerialAgent agent = GetAgent(agentName);
                // Writes the four values onto the agent's connection one by one; if an assignment
                // throws, the exception reaches the caller and the later values are not written.
                agent.Connection.BaudRate = param.BaudRate;
                agent.Connection.Parity = param.Parity;
                agent.Connection.DataBits = param.DataBits;
                agent.Connection.StopBits = param.StopBits;
                // Reached only after all four assignments succeed; the values are not validated
                // here.
                result = true;
            }
            return result;
        }

        #region <<Open>>
        /// <summary>
        /// Openメッセージをポストする。
        /// </summary>
        /// <param name="agentName"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>		
        public IAsyncResult BeginOpen(string agentName, Guid guid, string protocol, SerialParameter param,
                                      AsyncCallback callback, object state)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] BeginOpen() called. AgentName=" + agentName + " Guid=" + guid.ToString());

            SerialAsyncResult asyncResult;
            lock (locker)
            {
                // Created before the lookup, so even a failed call returns a result the caller can
                // pass to EndOpen.
                asyncResult = new SerialAsyncResult(callback, state);
                try
                {
                    // The arguments travel on the async result, which the OpenMessage carries to
                    // the agent.
                    asyncResult.AgentName = agentName;
                    asyncResult.Guid = guid;
                    asyncResult.Protocol = protocol;
                    asyncResult.Param = param;

                    ISerialAgent agent = GetAgent(agentName);
                    if (agent == null)
                    {
                        // The default message of this exception becomes the error text in the
                        // catch block.
                        throw new ArgumentException();
                    }

                    // Hands the work to the agent through an OpenMessage that wraps asyncResult;
                    // the response and completion come back through that same object.
                    agent.PostMessage(new OpenMessage(asyncResult));
                }
                catch (Exception ex)
                {
                    // エージェント不明エラー
                    asyncResult.Response.Error = new ErrorInformation(1, 516, ex.Message);
                    // Any failure here, including a fault from GetAgent, becomes error 516 in the
                    // response instead of a WCF fault. Completing at once lets EndOpen's wait
                    // return immediately.
                    asyncResult.OnCompleted();
                }
            }
            return asyncResult;
        }

        public ResponseData EndOpen(IAsyncResult asyncResult)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] EndOpen() called.");

            ResponseData result = new ResponseData();
            // Mono's dispatcher calls End before the agent has completed the operation.
            asyncResult.AsyncWaitHandle.WaitOne();
            lock (locker)
            {
                if (asyncResult != null)
                {
                    SerialAsyncResult commandResult = asyncResult as SerialAsyncResult;
                    try
                    {
                        // The response is cloned before the finally block disposes the async
                        // result.
                        result = commandResult.Response.Clone();
                        // 実行中エラーが発生していた場合はエラー情報を保持
                        if (commandResult.Response.Error != null)
                        {
                            ISerialAgent agent = GetAgent(commandResult.AgentName);
                            if (agent != null)
                            {
                                // A failed Open is kept on the agent as a SerialException in its
                                // Error property.
                                agent.Error = new SerialException(commandResult.Response.Error);
                            }
                        }
                    }
                    finally
                    {
                        // Disposed even if cloning throws, so the async result must not be used
                        // after this End call returns.
                        commandResult?.Dispose();
                    }
                }
            }
            return result;
        }
        #endregion <<Open>>
        #region <<Close>>
        /// <summary>
        /// Closeメッセージをポストする。
        /// </summary>
        /// <param name="agentName"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>		
        public IAsyncResult BeginClose(string agentName, Guid guid, AsyncCallback callback, object state)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] BeginClose() called. AgentName=" + agentName + " Guid=" + guid.ToString());

            SerialAsyncResult asyncResult;
            lock (locker)
            {
                // Same pattern as BeginOpen, with a CloseMessage; a failed post is reported as
                // error 518.
                asyncResult = new SerialAsyncResult(callback, state);
                try
                {
                    asyncResult.AgentName = agentName;
                    asyncResult.Guid = guid;

                    ISerialAgent agent = GetAgent(agentName);
                    if (agent == null)
                    {
                        throw new ArgumentException();
                    }

                    agent.PostMessage(new CloseMessage(asyncResult));
                }
                catch (Exception ex)
                {
                    // エージェント不明エラー
                    asyncResult.Response.Error = new ErrorInformation(1, 518, ex.Message);
                    // Completes immediately so that EndClose does not wait on an agent that never
                    // received the message.
                    asyncResult.OnCompleted();
                }
            }
            return asyncResult;
        }

        /// <summary>
        /// クローズする。
        /// </summary>
        /// <param name="asyncResult">平行処理情報</param>
        /// <returns></returns>		
        public ResponseData EndClose(IAsyncResult asyncResult)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] EndClose() called.");

            ResponseData result = new ResponseData();
            // Mono's dispatcher calls End before the agent has completed the operation.
            asyncResult.AsyncWaitHandle.WaitOne();

            lock (locker)
            {
                if (asyncResult != null)
                {
                    SerialAsyncResult commandResult = asyncResult as SerialAsyncResult;
                    try
                    {
                        // As in EndOpen: the response is copied, any error is recorded on the
                        // agent, and the async result is disposed.
                        result = commandResult.Response.Clone();
                        // 実行中エラーが発生していた場合はエラー情報を保持
                        if (commandResult.Response.Error != null)
                        {
                            ISerialAgent agent = GetAgent(commandResult.AgentName);
                            if (agent != null)
                            {
                                agent.Error = new SerialException(commandResult.Response.Error);
                            }
                        }
                    }
                    finally
                    {
                        commandResult?.Dispose();
                    }
                }
            }
            return result;
        }
        #endregion <<Close>>
        #region <<Request>>
        /// <summary>
        /// 命令処理をポストする。
        /// </summary>
        /// <param name="agentName"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>		
        public IAsyncResult BeginRequest(string agentName, Guid guid, RequestData data, DateTime timeout,
                                         AsyncCallback callback, object state)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] BeginRequest() called. AgentName=" + agentName + " Guid=" + guid.ToString());

            SerialAsyncResult asyncResult;
            lock (locker)
            {
                // Same pattern again; a failed post is reported as error 520.
                asyncResult = new SerialAsyncResult(callback, state);
                try
                {

                    asyncResult.AgentName = agentName;
                    asyncResult.Guid = guid;
                    asyncResult.Request = data;
                    // Timeout is a DateTime, so it is a point in time handed to the agent with the
                    // request, not a duration.
                    asyncResult.Timeout = timeout;

                    ISerialAgent agent = GetAgent(agentName);
                    if (agent == null)
                    {
                        throw new ArgumentException();
                    }

                    agent.PostMessage(new RequestMessage(asyncResult));
                }
                catch (Exception ex)
                {
                    // エージェント不明エラー
                    asyncResult.Response.Error = new ErrorInformation(1, 520, ex.Message);
                    // Completing here lets EndRequest return the error response without waiting on
                    // the agent.
                    asyncResult.OnCompleted();
                }
            }
            return asyncResult;
        }

        /// <summary>
        /// 命令を終了する。
        /// </summary>
        /// <param name="asyncResult">平行処理情報</param>
        /// <returns></returns>		
        public ResponseData EndRequest(IAsyncResult asyncResult)
        {
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] EndRequest() called.");

            ResponseData result = new ResponseData();
            // Mono's dispatcher calls End before the agent has completed the operation.
            asyncResult.AsyncWaitHandle.WaitOne();
            lock (locker)
            {
                if (asyncResult != null)
                {
                    SerialAsyncResult commandResult = asyncResult as SerialAsyncResult;
                    try
                    {
                        // The copy is taken before disposal, and a request error is recorded on
                        // the agent as in EndOpen.
                        result = commandResult.Response.Clone();
                        // 実行中エラーが発生していた場合はエラー情報を保持
                        if (commandResult.Response.Error != null)
                        {
                            ISerialAgent agent = GetAgent(commandResult.AgentName);
                            if (agent != null)
                            {
                                agent.Error = new SerialException(commandResult.Response.Error);
                            }
                        }
                    }
                    finally
                    {
                        commandResult?.Dispose();
                    }
                }
            }
            return result;
        }
        #endregion <<Request>>

        /// <summary>
        /// エージェントを取得する。
        /// </summary>
        /// <param name="agentName">エージェント名</param>
        /// <returns></returns>		
        private static ISerialAgent GetAgent(string agentName)
        {
            // Static, and called by the operations while they hold the instance lock.
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] GetAgent() called.");

            // 引数チェック
            if (agentName == null)
            {
                throw new FaultException<ErrorInformation>(new ErrorInformation(0, 4097, Resources.IDS_E_WcfHost_ArgumentNull));
            }

            // Looks the agent up by name in the shared AgentList.
            ISerialAgent agent = AgentList.Find(agentName);
            // An unknown name raises fault 4098 with the name formatted into the message, so a
            // caller gets either a non-null agent or an exception.
            if (agent == null)
            {
                // 不正パラメータエラー
                throw new FaultException<ErrorInformation>(new ErrorInformation(0, 4098, String.Format(Resources.IDS_E_WcfHost_Argument, agentName)));
            }
            return agent;
        }
        #endregion < IWcfHost >

        /// <summary>
        /// Dispose
        /// </summary>		
        public void Dispose()
        {
            // Only traces; the instance holds nothing to release beyond its lock object.
            Logger.WcfTrace.TraceInformation("[SerialWcfHost] Dispose() called.");

        }
    }
}
