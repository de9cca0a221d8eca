using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Represents the Serial service client.
    /// </summary>
    public class SerialService : IClientService
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <remarks>
        /// Default constructor.
        /// </remarks>
        public SerialService()
        {
        }

        /// <summary>
        /// Gets the the group collection.
        /// </summary>
        /// <returns>The name of the the group collection.</returns>
        public string[] GetGroups()
        {
            Trace.WriteLine("[SerialClient] GetGroups() called.");

            return new ServiceSettings().Connections.GetGroupNames();
        }

        /// <summary>
        /// Gets the agent collection.
        /// </summary>
        /// <param name="group">Target group.</param>
        /// <param name="all">Get all agents.</param>
        /// <returns>The name of the agent collection.</returns>
        public SerialAgent[] GetAgents(string group, bool all)
        {
            Trace.WriteLine("[SerialClient] GetAgents() called.");

            // An empty, null or unknown group name is rejected before any call to the service is
            // made.
            if (string.IsNullOrEmpty(group) ||
                !new List<string>(GetGroups()).Contains(group))
            {
                throw new ArgumentNullException();
            }

            List<SerialAgent> collection = new List<SerialAgent>();

            // The shared lock makes each service call wait for any other call from this client to
            // finish first.
            lock (ChannelHelper.Locker)
            {
                // Each call through Execute opens a new channel and closes it again, so the list
                // shows the service state only at the moment of the call.
                var agentNames = ChannelHelper.Execute(p => p.GetAgentNames(group, all));

                if (agentNames.Length > 0)
                {
                    // A SerialAgent is built for each name, and each one makes its own calls to
                    // the service, so one list costs one call plus two per agent.
                    collection.AddRange(
                        agentNames.Select(
                            agentName => new SerialAgent(agentName)
                        ));
                }
            }

            return collection.ToArray();
        }

        /// <summary>
        /// Gets the error information.
        /// </summary>
        /// <returns>The error information.</returns>
        public ErrorInformation GetError()
        {
            Trace.WriteLine("[SerialClient] GetError() called.");

            ErrorInformation error;

            lock (ChannelHelper.Locker)
            {
                // If the service is not running, Execute throws a SerialException before it
                // contacts the service.
                error = ChannelHelper.Execute(p => p.GetError());
            }

            return error;
        }
    }
}
