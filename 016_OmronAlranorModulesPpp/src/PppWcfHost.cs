/*
 * Implements the WCF service contract through which clients query and drive the PPP agents held in
 * AgentList. With per-call instancing a new object serves each request, so all shared state lives
 * in AgentList, the agents and PppService.Error. Calls fault with ErrorInformation: 0x1001 for a
 * null argument, 0x1002 for an unknown agent name and 0x201 when the agent's status does not allow
 * the command. Connect blocks until the agent answers through a MessageAsyncResult, while
 * Disonnect only posts its request. Both check status and post while locking the agent object, the
 * same lock GetAgentInformation takes to read a consistent snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Device.Ppp;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.Ppp.Properties;



namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PppWcfHostはIPppWcfHostサービス契約の実装です。
    /// 
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    class PppWcfHost : IPppWcfHost
    {
        /// <summary>
        /// KeepAliveメソッドです。
        /// </summary>
        public void KeepAlive()
        {
        }

        /// <summary>
        /// Agentが存在するかどうかを確認します。
        /// </summary>
        /// <param name="agentName"></param>
        /// <returns></returns>
        public bool IsExistAgent(String agentName)
        {
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] IsExistAgentName() called.");
            if (agentName == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1001, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_ArgumentNull)
                    );
            }

            // リストから該当のオブジェクトを検索する
            IPppAgent agent = AgentList.Find(agentName);

            // An unknown name gives false rather than a fault, unlike the other calls that take an
            // agent name.
            return (agent != null); // 存在していればtrue(成功)、でなければfalse(失敗)
        }

        /// <summary>
        /// グループに属するAgentの名前を取得します。
        /// </summary>
        /// <param name="group"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public String[] GetAgentNames(String group, bool all)
        {
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] GetAgentNames() called.");
            if(group == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1001, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_ArgumentNull )
                    );
            }

            // リストから該当のオブジェクトを列挙する
            List<String> names = new List<String>();
            // Works on a snapshot of the registry. With all set, every agent of the group is
            // listed; otherwise only agents whose RAS connection is accepted and whose status is
            // Connected. An empty array comes back when nothing matches.
            foreach (IPppAgent Agent in AgentList.Values)
            {
                // グループ確認
                if (Agent.Group != group) continue;

                // 全探索 or アクセス権が付与されたエージェントか？
                if (all || (RasConnectionManager.IsRasConnectionAccepted(Agent.Group, Agent.TargetDevice.HardwareKey) &&
                    Agent.Status == PppAgentStatus.Connected))
                {
                    names.Add(Agent.AgentName);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// サービスがエラー発生時の情報を取得します。
        /// エラー情報が存在しない場合は、nullを返します。
        /// </summary>
        /// <returns></returns>
        public ErrorInformation GetError()
        {
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] GetError() called.");
            // This is the service-wide error, such as an install failure the agent manager stored;
            // null means none has been recorded.
            if(PppService.Error == null)
            {
                return null;
            }
            else
            {
                return PppService.Error.ErrorInfo;
            }
        }

        /// <summary>
        /// PPPエージェント情報を取得します。
        /// </summary>
        /// <param name="agentName"></param>
        /// <returns></returns>
        public PppAgentInformation GetAgentInformation(String agentName)
        {
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] GetAgentInformation() called.");
            if (agentName == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1001, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_ArgumentNull)
                    );
            }

            // リストから該当のオブジェクトを検索する
            IPppAgent agent = AgentList.Find(agentName);
            if (agent == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1002, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_Argument)
                    );
            }

            PppAgentInformation info;
            // All fields are read under the agent lock, the same one Connect and Disonnect hold
            // while checking status and posting, so this snapshot cannot interleave with those
            // steps.
            lock (agent)
            {
                info = new PppAgentInformation(
                        agent.Status,
                        (agent.Error != null ? agent.Error.ErrorInfo : null),
                        RasConnectionManager.IsRasConnectionAccepted(agent.Group, agent.TargetDevice.HardwareKey),
                        agent.TargetDevice,
                        agent.RasConn
                        );
            }

            return info;
        }

        /// <summary>
        /// リモートアクセス接続要求を行います。
        /// 接続状態の場合や内部エラーがある場合には異常終了します。
        /// </summary>
        /// <param name="agentName"></param>
        public virtual void Connect(String agentName)
        {
            // リストから該当のオブジェクトを検索する
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] Connect() called.");
            if (agentName == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1001, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_ArgumentNull)
                    );
            }

            IPppAgent agent = AgentList.Find(agentName);
            if (agent == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1002, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_Argument)
                    );
            }
            MessageAsyncResult res;
            lock (agent)
            {
                // オブジェクトに指示を発行する
                res = new MessageAsyncResult(null, null);
                // Only an Idle agent (the one state that handles a connect) may connect; any other status fails with code 0x201.
                // The result is attached after this check, so a refused call never replaces a pending Connect's result.
                if (agent.Status != PppAgentStatus.Idle)
                {
                    // RAS接続中の場合は、要求を拒絶して、接続中はエラーとして返す
                    throw new FaultException<ErrorInformation>(
                        new ErrorInformation(1, 0x201, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_CommandCannotExecute)
                        );
                }
                agent.ConnectAsyncResult = res;
                // The agent is posted the same result object it stores, which is the handle this
                // call waits on below.
                agent.PostMessage(new ApiRasConnectMessage(res));
            }

            // The call blocks, without holding the agent lock, until the agent signals the
            // result, with no timeout.
            res.AsyncWaitHandle.WaitOne();
            // The lock is taken again after the wait, so the cleanup and the error read are
            // ordered with other calls on the same agent.
            lock (agent)
            {
                // Cleared only while it is still this call's result.
                if (agent.ConnectAsyncResult == res)
                {
                    agent.ConnectAsyncResult = null;
                }
                // A failed result is reported with the agent's own stored error information, so
                // the fault carries the cause the agent recorded.
                if (res.Result != MessageResult.Success)
                {
                    // エラー発生時は、エラー情報を取得し、
                    throw new FaultException<ErrorInformation>(agent.Error.ErrorInfo);
                }
                else
                {
                    // 正常に処理が終了した場合は、そのまま処理を終了 = 戻り値なし
                }
            }
        }

        /// <summary>
        /// リモートアクセス切断要求を行います。
        /// 切断状態の場合や内部エラーがある場合には異常終了します。
        /// </summary>
        /// <param name="agentName"></param>
        public void Disonnect(String agentName)
        {
            // リストから該当のオブジェクトを検索する
            PppLogger.ServiceTrace.TraceInformation("[PppWcfHost] Disonnect() called.");
            if (agentName == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1001, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_ArgumentNull)
                    );
            }

            IPppAgent agent = AgentList.Find(agentName);
            if (agent == null)
            {
                throw new FaultException<ErrorInformation>(
                    new ErrorInformation(1, 0x1002, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_Argument)
                    );
            }
            lock (agent)
            {
                // オブジェクトに指示を発行する
                if ((agent.Status != PppAgentStatus.Connecting) && (agent.Status != PppAgentStatus.Connected))
                {
                    // 接続中以外の場合は異常終了する
                    throw new FaultException<ErrorInformation>(
                        new ErrorInformation(1, 0x201, Omron.Alranor.Modules.Ppp.Properties.Resources.IDS_E_CommandCannotExecute)
                        );
                }
                // The request is only queued: the call returns before the agent has disconnected,
                // and the resulting status must be read through GetAgentInformation.
                agent.PostMessage(new ApiRasDisconnectMessage());
            }
        }
    }
}
