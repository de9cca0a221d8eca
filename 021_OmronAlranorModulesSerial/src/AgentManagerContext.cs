/*
 * Builds the context for the serial agent manager's state machine and keeps the service settings
 * for later use. The factory creates the context, adds one AgentManagerState as its only state and
 * makes it the initial state. It then binds each device message type (connected, disconnected,
 * installed, uninstalled, resume, suspend) to a handler name.
 */
using System.Collections.Generic;
using System.Linq;
using Omron.Alranor.Modules.Serial;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// USB serial device manager class
    /// </summary>
    internal class AgentManagerContext : AgentContextBase<IAgentManagerState>
    {
        /// <summary>
        /// AgentManagerContext
        /// </summary>
        /// <param name="setting">ServiceSettings</param>
        public AgentManagerContext(ServiceSettings setting)
        {
            SerialSettings = setting;
        }

        /// <summary>
        /// Create Agent Instance Process
        /// </summary>
        /// <param name="setting">ServiceSettings</param>
        /// <returns>AgentManagerContext</returns>
        public static AgentManagerContext CreateInstance(ServiceSettings setting)
        {
            Logger.AgentManTrace.Trace("AgentManager Context Creating.");
            AgentManagerContext agentMgrContext = new AgentManagerContext(setting);
            List<IAgentManagerState> list = new List<IAgentManagerState>();
            AgentManagerState agentMgrState = new AgentManagerState(agentMgrContext);
            list.Add(agentMgrState);
            agentMgrContext.AddAgentState(list.ToArray());

            // Picks the initial state by the class's simple name, after AddAgentState, so a state
            // with that name has already been added.
            agentMgrContext.SetInitialState(typeof(AgentManagerState).Name);

            // Handlers are given as name strings, so the compiler does not check them against the
            // state class's methods.
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_connected, "OnConnected");
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_disconnected, "OnDisconnected");
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_installed, "OnInstalled");
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_uninstalled, "OnUninstalled");
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_resume, "OnResume");
            agentMgrContext.AddEventHandler((int)AgentManagerState.MessageType.device_suspend, "OnSuspend");

            Logger.AgentManTrace.Trace("AgentManager Context Created.");
            return agentMgrContext;
        }

        /// <summary>
        /// Set only in the constructor; the private setter stops other classes from replacing it.
        /// </summary>
        public ServiceSettings SerialSettings { get; private set; }
    }
}
