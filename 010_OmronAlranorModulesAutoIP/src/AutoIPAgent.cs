/*
 * Wraps an AutoIPAgentContext in an agent and registers every agent in a static dictionary keyed
 * by its Id. The CreateInstance overloads build the context, set Id, the starting address and
 * Active, and can also copy the adapter's name, description, MAC address and DHCP flag from a
 * NetworkInterface. AgentInfo and Active read or write the context under its SyncRoot, so callers
 * outside the state machine see consistent values.
 */
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Omron.Alranor.Modules.ServiceFrameworks;
using System.Net;

namespace Omron.Alranor.Modules.AutoIP
{
    public class AutoIPAgent : AgentBase<IAutoIPAgentState>
    {
        /// <summary>
        /// The map is static and shared by all agents, and entries are added only by the
        /// constructor.
        /// </summary>
        private static Dictionary<string, AutoIPAgent> mAllAgent = new Dictionary<string, AutoIPAgent>();
        public static Dictionary<string, AutoIPAgent> AllAgent
        {
            get
            {
                return AutoIPAgent.mAllAgent;
            }
        }

        private string mId;

        public AutoIPAgent(string id, AgentContextBase<IAutoIPAgentState> context)
            :base(context)
        {
            this.mId = id;
            // Dictionary.Add throws on a duplicate key, so creating a second agent with the same
            // id fails at this line.
            AutoIPAgent.mAllAgent.Add(this.mId, this);
        }

        public static AutoIPAgent CreateInstance(string id, bool active, IPAddress initialAddress)
        {
            AutoIPAgentContext context = AutoIPAgentContext.CreateInstance();
            context.Id = id;
            // The starting address becomes LastIPAddress, which seeds the first address request
            // after LinkUp.
            context.LastIPAddress = initialAddress;
            context.Active = active;

            return new AutoIPAgent(id, context);
        }

        public static AutoIPAgent CreateInstance(string id, bool active, IPAddress initialAddress, NetworkInterface nic)
        {
            AutoIPAgentContext context = AutoIPAgentContext.CreateInstance();
            context.Id = id;
            context.LastIPAddress = initialAddress;
            context.Active = active;
            context.AdapterDescription = nic.Description;
            context.AdapterName = nic.Name;
            context.PhysicalAddress = nic.GetPhysicalAddress();
            context.DhcpEnabled = nic.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;

            return new AutoIPAgent(id, context);
        }

        public string Id
        {
            get
            {
                return mId;
            }
        }

        /// <summary>
        /// 問い合わせ
        /// </summary>
        public AutoIpAgentInfo AgentInfo
        {
            get
            {
                AutoIpAgentInfo agentInfo = new AutoIpAgentInfo();
                // All fields are copied inside one lock on SyncRoot, so the snapshot cannot mix
                // values from before and after a state change.
                AutoIPAgentContext context = (AutoIPAgentContext) mContext;
                lock (context.SyncRoot)
                {
                    agentInfo.AdapterName = context.AdapterName;
                    agentInfo.AdapterDescription = context.AdapterDescription;
                    agentInfo.AdapterId = Id;
                    agentInfo.ErrorCode = context.Error;
                    agentInfo.IPAddress = context.IPAddress;
                    agentInfo.State = ((IAutoIPAgentState)context.CurrentState).State;
                    agentInfo.Active = context.Active;
                }
                return agentInfo;
            }
        }

        /// <summary>
        /// The base is disposed first, and then the state that is current at that moment is
        /// disposed.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ((AutoIpAgentStateBase)mContext.CurrentState).Dispose();
        }

        public bool Active
        {
            get
            {
                AutoIPAgentContext context = (AutoIPAgentContext)mContext;
                lock (context.SyncRoot)
                {
                    return context.Active;
                }
            }
            set
            {
                AutoIPAgentContext context = (AutoIPAgentContext)mContext;
                lock (context.SyncRoot)
                {
                    context.Active = value;
                }
            }
        }
    }
}
