using System;
using System.Collections.Generic;
using System.Linq;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// The network browser class of DirectEthernet.<br></br>
    /// This class discover a DirectEthernet network.
    /// </summary>
    public class DirectEthernetNetworkBrowser : INetworkBrowser
    {
        #region INetworkBrowser メンバ

        /// <summary>
        /// Discover a network.<br></br>
        /// This method discover a network.
        /// </summary>
        /// <param name="networkType">The type of a network.</param>
        /// <returns>The <see cref="NetworkCollection"/> of found networks.</returns>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="networkType"/> is <see langword="null"/>.</exception>
        /// <remarks>The exception of inheritance source is inherited.</remarks>
        public NetworkCollection GetNetworks(string networkType)
        {
            return this.GetNetworks(networkType, false);
        }

        /// <summary>
        /// Discover a network.<br />
        /// This method discover a network.
        /// </summary>
        /// <param name="networkType">The type of a network.</param>
        /// <param name="all">Specify whether to get all the networks.<br></br>
        /// <see langword="true"/>: get all networks, <see langword="false"/>: get applicable network only. </param>
        /// <returns>The <see cref="NetworkCollection"/> of found networks.</returns>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="networkType"/> is <see langword="null"/>.</exception>
        /// <remarks>The exception of inheritance source is inherited.</remarks>
        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            // A null type is rejected before the empty-string check, so callers get
            // ArgumentNullException rather than ArgumentException.
            if (networkType == null)
            {
                throw new ArgumentNullException("networkType");
            }
            // Only the empty string is accepted as a network type, even though GetNetworkTypes
            // reports "DirectEthernet".
            if (networkType != string.Empty)
            {
                throw new ArgumentException();
            }

            List<INetwork> networks = new List<INetwork>();
            try
            {
                foreach (Omron.Alranor.Modules.AutoIP.AutoIpInfo agentInfo
                    in Omron.Alranor.Modules.AutoIP.AutoIpInfo.GetAllInfo())
                {
                    // Unless all is true, only adapters whose agent is in Start or Stop are
                    // listed, which are exactly the states Status maps to Ready.
                    if (agentInfo.State == Omron.Alranor.Modules.AutoIP.AutoIPState.Start
                        || agentInfo.State == Omron.Alranor.Modules.AutoIP.AutoIPState.Stop
                        || all)
                    {
                        DirectEthernetNetwork network = new DirectEthernetNetwork(agentInfo);
                        networks.Add(network);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing agents or building a network is rethrown as a
                // SysLibException, so no partial list is returned.
                DirectEthernetNetwork.ThrowException(ex);
            }

            // Sorted by adapter name so the order is stable regardless of the order the agent
            // reports adapters.
            return new NetworkCollection(
                (from network in networks orderby network.Name select network).ToList());
        }

        /// <summary>
        /// Get a <see cref="String"/> array of network types.
        /// </summary>
        /// <returns>A <see cref="String"/> array of network types.</returns>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <remarks>The exception of inheritance source is inherited.</remarks>
        public string[] GetNetworkTypes()
        {
            string[] types = new string[] { "DirectEthernet" };
            return types;
        }

        #endregion
    }
}
