/*
 * Builds the agent manager on top of its context and controls the lifetime of every registered PPP
 * agent. CreateInstance makes the context and the manager, and Initialize must run before use to
 * empty the shared AgentList. Terminate shuts the agents down during service stop. It first posts
 * a disconnect message to every agent, then stops each one and waits on their terminate events.
 * Between waits it asks the service controller for more time, and it aborts agent threads that are
 * still running if they do not finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Omron.Alranor.Modules.Device;
using System.ServiceProcess;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// AgentManagerの基本機能を実装するクラスです。
    /// </summary>
    public class AgentManager : AgentBase<IAgentManagerState>
    {
        /// <summary>
        /// Milliseconds, used both as the wait timeout and as the extra time requested from the
        /// service controller, so each request covers one more wait.
        /// </summary>
        private const int RequestAdditionalTime = 6000;
        /// <summary>
        /// AgentManagerクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="context"></param>
        public AgentManager(AgentContextBase<IAgentManagerState> context) :
            base(context) { }

        /// <summary>
        /// AgentManagerのインスタンスを生成します。
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static AgentManager CreateInstance(PppSettings settings)
        {
            PppLogger.AgentManTrace.Trace("AgentManager Creating.");

            AgentManagerContext context = AgentManagerContext.CreateInstance(settings);

            AgentManager agentManager = new AgentManager(context);

            PppLogger.AgentManTrace.Trace("AgentManager Created.");
            return agentManager;
        }

        /// <summary>
        /// AgentManagerを初期化します。
        /// AgentManagerの使用を開始する前に呼び出して下さい。
        /// </summary>
        public void Initialize()
        {
            PppLogger.AgentManTrace.Trace("AgentManager Initializing.");

            // AgentListの初期化
            AgentList.Initialize();

            PppLogger.AgentManTrace.Trace("AgentManager Initialized.");
        }

        /// <summary> 
        /// 登録済みのGroupAgentを停止します。
        /// </summary>
        public void Terminate(ServiceBase service)
        {
            PppLogger.AgentManTrace.Trace("AgentManager Terminating.");

            List<ManualResetEvent> events = new List<ManualResetEvent>();
            // 有効なすべてのエージェントを停止する
            foreach (IPppAgent agent in AgentList.Values)
            {
                // 不要なエージェントを停止する
                agent.PostMessage(new DeviceDisconnectedMessage());
            }
            // Values is read again here and returns a fresh snapshot, so an agent added after the
            // disconnect pass is still stopped.
            foreach (IPppAgent agent in AgentList.Values)
            {
                // 不要なエージェントを停止する
                agent.Stop();
                events.Add(agent.TerminateEvent);
            }

            // すべてのスレッドが終了するまで待つ
            if (0 < events.Count)
            {
                // The count check matters because WaitHandle.WaitAll rejects an empty array.
                // Worked example: waitCount starts at 5, so after five timed-out waits of 6000 ms,
                // about 30 seconds in all, running agents are aborted and the loop ends. Any wait
                // that succeeds earlier ends the loop at once.
                int waitCount = 5; // 最大5回まで待つ
                while(!WaitHandle.WaitAll(events.ToArray(), RequestAdditionalTime))
                {
                    service.RequestAdditionalTime(RequestAdditionalTime);

                    // 規定回数待っても終了しない場合は、処理を終了する
                    if((--waitCount) == 0)
                    {
                        // Only agents whose thread reports Running are aborted; the others are
                        // left as they are, and the method returns without waiting again.
                        foreach (IPppAgent agent in AgentList.Values)
                        {
                            // 実行中のスレッドがあれば中断する
                            if (agent.ThreadState == System.Threading.ThreadState.Running)
                            {
                                agent.Abort();
                            }
                        }
                        break;
                    }
                }
            }

            PppLogger.AgentManTrace.Trace("AgentManager Terminated.");
        }
    }
}
