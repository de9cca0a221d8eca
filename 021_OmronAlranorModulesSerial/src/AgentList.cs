using System;
using System.Collections.Generic;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// The list of Serial Agent.
    /// </summary>
    public static class AgentList
    {
        /// <summary>
        /// Keyed by agent name, so at most one agent per name; every access locks this dictionary.
        /// </summary>
        private static Dictionary<string, ISerialAgent> list = new Dictionary<string, ISerialAgent>();

        /// <summary>
        /// Gets the serial agent list.
        /// </summary>
        /// <value>The values.</value>
        public static List<ISerialAgent> Values
        {
            // Returns a copy taken under the lock, so callers can enumerate it while agents are
            // added or the list is cleared.
            get
            {
                List<ISerialAgent> ret;

                lock (list)
                {
                    ret = new List<ISerialAgent>(list.Values);
                }
                return ret;
            }
        }

        /// <summary>
        /// Initializes the list.
        /// </summary>
        public static void Initialize()
        {
            lock (list)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Adds specified Serial Agent to list.
        /// </summary>
        /// <param name="agent">The Serial Agent.</param>
        /// <returns>
        /// Return true when Serial Agent is added to list successfully.
        /// Return false when list already contains same Serial Agent.
        /// </returns>
        public static bool Add(ISerialAgent agent)
        {
            // A null agent is rejected before the lock, since its name is needed as the key.
            if (agent == null)
            {
                throw new ArgumentNullException();
            }

            bool ret;

            lock (list)
            {
                // A duplicate name leaves the existing agent in place and reports false instead of
                // throwing.
                if (list.ContainsKey(agent.AgentName))
                {
                    Logger.AgentManTrace.Trace("AgentList : Cannot Add " + agent.AgentName);
                    ret = false;
                }
                else
                {
                    list.Add(agent.AgentName, agent);
                    Logger.AgentManTrace.Trace("AgentList : Add " + agent.AgentName);
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the Serial Agent with agentName.
        /// </summary>
        /// <param name="agentName">The Serial Agent name.</param>
        /// <returns>Serial Agent.</returns>
        public static ISerialAgent Find(string agentName)
        {
            // A null name is rejected up front; an unknown name returns null rather than throwing.
            if (agentName == null)
            {
                throw new ArgumentNullException();
            }

            ISerialAgent ret;

            lock (list)
            {
                if (list.ContainsKey(agentName))
                {
                    Logger.AgentManTrace.Trace("AgentList : Find " + agentName);
                    ret = list[agentName];
                }
                else
                {
                    Logger.AgentManTrace.Trace("AgentList : Cannot Find " + agentName);
                    ret = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the Serial Agent with group and hardwareKey.
        /// </summary>
        /// <param name="group">The serial group.</param>
        /// <param name="hardwareKey">The hardware key.</param>
        /// <returns>Serial Agent.</returns>
        public static ISerialAgent Find(string group, string hardwareKey)
        {
            // Builds the same name the agent was registered under, so lookup by group and hardware
            // key matches lookup by name.
            return Find(AgentNameGenerator.GenerateAgentName(group, hardwareKey));
        }
    }
}
