/*
 * Creates the context that drives the agent manager's state machine and carries the PPP settings
 * its handlers read. CreateInstance registers AgentManagerState as the single, initial state and
 * maps each device and power event code to a handler name.
 */
using System.Collections.Generic;
using System.Linq;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// AgentManagerContextを処理するクラスです。
    /// </summary>
    internal class AgentManagerContext : AgentContextBase<IAgentManagerState>
    {
        /// <summary>
        /// AgentManagerContxtのインスタンスを生成します。
        /// </summary>
        public AgentManagerContext(PppSettings setting)
        {
            this.setting = setting;
        }

        /// <summary>
        /// AgentManagerContxtの新しいインスタンスを生成します。
        /// </summary>
        /// <param name="setting">
        /// 参照するデバイス設定情報</param>
        public static AgentManagerContext CreateInstance(PppSettings setting)
        {
            PppLogger.AgentManTrace.Trace("AgentManager Context Creating.");

            AgentManagerContext context = new AgentManagerContext(setting);
            // The state gets the context it belongs to before it is registered, so its handlers
            // can reach PppSettings and SyncRoot through it.
            List<IAgentManagerState> states = new List<IAgentManagerState>();
            states.Add(new AgentManagerState(context));
            context.AddAgentState(states.ToArray());
            // The initial state is picked by type name, which equals the Name that
            // AgentManagerState sets from GetType().Name.
            context.SetInitialState(typeof(AgentManagerState).Name);

            // The handler names are strings that match the method names declared in
            // AgentManagerState, so renaming one of those methods means changing the string here
            // too. The connect and install handlers take a hardware key, while OnResume and
            // OnSuspend take no arguments.
            context.AddEventHandler((int)Event.CONNECTED, "OnConnected");
            context.AddEventHandler((int)Event.DISCONNECTED, "OnDisconnected");
            context.AddEventHandler((int)Event.INSTALLED, "OnInstalled");
            context.AddEventHandler((int)Event.REINSTALLED, "OnReinstalled");
            context.AddEventHandler((int)Event.UNINSTALLED, "OnUninstalled");
            context.AddEventHandler((int)Event.RESUME, "OnResume");
            context.AddEventHandler((int)Event.SUSPEND, "OnSuspend");

            PppLogger.AgentManTrace.Trace("AgentManager Context Created.");
            return context;
        }

        /// <summary>
        /// PppSettingsを格納します。
        /// </summary>
        public PppSettings PppSettings
        {
            get
            {
                // Returns the settings given at construction; this class never reassigns them.
                return this.setting;
            }
        }

        /// <summary>
        /// デバイス設定情報を格納します。
        /// </summary>
        private PppSettings setting;
    }
}
