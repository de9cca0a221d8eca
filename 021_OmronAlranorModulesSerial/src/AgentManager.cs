/*
 * Manages the agents kept in the shared AgentList, one set per USB device. CreateInstance builds
 * an AgentManagerContext from the service settings and wraps it, and Initialize prepares
 * AgentList. Terminate posts a DisconnectedMessage to each agent, then stops each agent and
 * collects its TerminateEvent. It then waits for all of those events, asking the service for more
 * stop time after each 5-second timeout.
 */
using System.ServiceProcess;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Omron.Alranor.Modules.ServiceFrameworks;
using System;

namespace Omron.Alranor.Modules.Serial
{
	#region public class AgentManager

	/// <summary class="summarytypography">
	/// USB Device 単位のAgentを管理するAgentクラスです。 
	/// </summary>
	public class AgentManager : AgentBase<IAgentManagerState>
	{
		/// <summary class="summarytypography">
		/// 終了時、Agentスレッドへ追加する時間[ms]
		/// </summary>
		private const int RequestAdditionalTime = 5000;

		/// <summary class="summarytypography">
		/// AgentManager クラスの新しいインスタンスを初期化します。
		/// </summary>
		public AgentManager(AgentContextBase<IAgentManagerState> context)
			: base(context)
		{
		}

		/// <summary class="summarytypography">
		/// AgentManagerクラスのインスタンスを作成します。
		/// </summary>
		public static AgentManager CreateInstance(ServiceSettings settings)
		{
			Logger.AgentManTrace.Trace("AgentManager Creating.");
			AgentManagerContext context = AgentManagerContext.CreateInstance(settings);
			var instance = new AgentManager(context);
			Logger.AgentManTrace.Trace("AgentManager Created.");
			return instance;
		}

		/// <summary class="summarytypography">
		/// AgentManagerクラスのを初期化します。
		/// </summary>
		public void Initialize()
		{
			Logger.AgentManTrace.Trace("AgentManager Initializing.");

			AgentList.Initialize();

			Logger.AgentManTrace.Trace("AgentManager Initialized.");
		}

		/// <summary>
		/// サービスを停止します。
		/// </summary>
		public void Terminate(ServiceBase service)
		{
			Logger.AgentManTrace.Trace("AgentManager Terminating.");

			var events = new List<ManualResetEvent>();
			// Every agent is sent the disconnect before any agent is stopped.
			foreach (var agent in AgentList.Values)
			{
				agent.PostMessage(new DisconnectedMessage());
			}
			foreach (var agent in AgentList.Values)
			{
				events.Add(agent.TerminateEvent);
				agent.Stop();
			}

			Logger.AgentManTrace.Trace("AgentManager Terminating.");

			// With no agents there is nothing to wait for, so the wait is skipped.
			if (0 < events.Count)
			{
				// The loop allows six timed-out waits. Each 5000 ms timeout requests 5000 ms more
				// and decrements count, so the sixth timeout (about 30 s) brings count to 0.
				int count = 6;
				while (!WaitHandle.WaitAll(events.ToArray(), RequestAdditionalTime))
				{
					Logger.AgentManTrace.Trace("AgentManager Terminating. service.RequestAdditionalTime(5000)");
					service.RequestAdditionalTime(RequestAdditionalTime);
					if (--count == 0)
					{
						// Only agents whose thread state is exactly Running are aborted, and the
						// loop then exits without waiting again.
						var items = AgentList.Values.Where(
							agent => agent.ThreadState == ThreadState.Running);
						foreach (var item in items)
						{
							item.Abort();
						}
						break;
					}
				}
			}

			Logger.AgentManTrace.Trace("AgentManager Terminated.");
		}
	}

	#endregion
}
