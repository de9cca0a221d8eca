using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Omron.Alranor.Modules.AutoIP;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// The class of direct ethernet network.<br></br>
    /// This class communicates with the node in direct ethernet network.
    /// </summary>
    [ComSourceInterfaces(typeof(IDiscoveryEvents))] 
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B2802D96-6CE7-4a95-8EE4-AF50D617BCF4")]
    public class DirectEthernetNetwork : EthernetNetwork, IDirectEthernetNetwork
    {
        #region フィールド・コンストラクタ

        private AutoIpInfo mAgentInfo;

        /// <summary>
        /// The constructor of a class.
        /// </summary>
        /// <param name="info">The Information of AutoIP agent.</param>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="info"/> is <see langword="null"/>.</exception>
        public DirectEthernetNetwork(Omron.Alranor.Modules.AutoIP.AutoIpInfo info)
            : base(
            CheckInfo(info).IPAddress,
            info.SubnetMask,
            info.AdapterName,
            info.AdapterDescription,
            info.AdapterId)
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork({0})", info));
            this.mAgentInfo = info;
        }

        private static AutoIpInfo CheckInfo(AutoIpInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            return info;
        }

        #endregion

        #region IEthernetNetwork メンバ

        /// <summary>
        /// Discover nodes.<br></br>
        /// This method discovers the node that exists in the network.
        /// </summary>
        /// <param name="timeout">A timeout.</param>
        /// <returns>The <see cref="EthernetNodeCollection"/> of discovered nodes.</returns>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/>
        /// is negative.</exception>
        /// <remarks>This method is synchronous process.</remarks>
        public override INodeCollection DiscoverNodes(long timeout)
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork.DiscoverNodes({0})", timeout));
            if (timeout < 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // Refresh first so Status reflects the agent's current state, and the base search uses
            // the current address and mask.
            Refresh();
            // Only Start and Stop count as Ready; any other state, such as Disappearance or
            // WaitStart, fails with NetNoModule and detail 1.
            if (this.Status == NetworkStatus.Ready)
            {
                return base.DiscoverNodes(timeout);
            }
            else
            {
                string errorMessage = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.ErrorNotConnected, this.Status);
                SysLibTrace.TraceError(errorMessage);
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.NetNoModule, 1, errorMessage);
            }
        }

        /// <summary>
        /// Start discovery.<br></br>
        /// The node that exists in the network is asynchronously discovered.
        /// </summary>
        /// <param name="state">The state object.</param>
        /// <param name="timeout">A timeout.</param>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/>
        /// is zero or negative.</exception>
        /// <remarks>This method is asynchronous process.</remarks>
        public override IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork.StartDiscovery({0})", timeout));
            // Unlike DiscoverNodes, which accepts zero, an asynchronous search needs a positive
            // timeout.
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // Same readiness rule as DiscoverNodes: refresh, then refuse anything but Ready.
            Refresh();
            if (this.Status == NetworkStatus.Ready)
            {
                return base.StartDiscovery(state, timeout);
            }
            else
            {
                string errorMessage = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.ErrorNotConnected, this.Status);
                SysLibTrace.TraceError(errorMessage);
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.NetNoModule, 1, errorMessage);
            }
        }

        #endregion

        #region IDirectEthernetNetwork メンバ

        /// <summary>
        /// Get whether network is active.
        /// </summary>
        /// <value><see langword="true"/>: network is active, <see langword="false"/>: network is inactive.</value>
        public override bool Active
        {
            get { return this.mAgentInfo.Active; }
        }

        /// <summary>
        /// Active network.
        /// </summary>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        public override void Activate()
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork.Activate()"));
            try
            {
                this.mAgentInfo.Activate();
                // Re-read the agent after the change so Active and Status reflect the new state on
                // the next read.
                this.mAgentInfo.Refresh();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Inactive network.
        /// </summary>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        public override void Inactivate()
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork.Inactivate()"));
            try
            {
                this.mAgentInfo.Inactivate();
                // Re-read the agent after the change so Active and Status reflect the new state on
                // the next read.
                this.mAgentInfo.Refresh();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Refresh the network information.
        /// </summary>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        public override void Refresh()
        {
            SysLibTrace.Trace(string.Format("DirectEthernetNetwork.Refresh()"));
            try
            {
                this.mAgentInfo.Refresh();

                // Copies the refreshed address and mask into the base class, whose values were
                // otherwise fixed at construction.
                base.IPAddress = this.mAgentInfo.IPAddress;
                base.SubnetMask = this.mAgentInfo.SubnetMask;
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Get the network name of the network.
        /// </summary>
        /// <value>The network name of the network.</value>
        public override string Name
        {
            get { return this.mAgentInfo.AdapterName; }
        }

        /// <summary>
        /// Get the network description of the network.
        /// </summary>
        /// <value>The network description of the network.</value>
        public override string Description
        {
            get { return this.mAgentInfo.AdapterDescription; }
        }

        /// <summary>
        /// Get the IP address of the physical interface which has joint of network.
        /// </summary>
        /// <value>The IP address (format "n.n.n.n")</value>
        public override string InterfaceAddress
        {
            // Read from the agent's last refresh, not from the base-class copy, so this can differ
            // from base.IPAddress until Refresh runs.
            get { return this.mAgentInfo.IPAddress.ToString(); }
        }

        /// <summary>
        /// Get the subnet mask of the physical interface which has joint of Ethernet network.
        /// </summary>
        /// <value>The subnet mask (format "n.n.n.n")</value>
        public override string InterfaceSubnet
        {
            get { return this.mAgentInfo.SubnetMask.ToString(); }
        }

        /// <summary>
        /// Get the IP address of the physical interface which has joint of network.
        /// </summary>
        /// <value>The IP address (format int32)</value>
        public override int InterfaceAddressInt32
        {
            // IPAddress.Address is a long; the cast keeps its low 32 bits, which hold the whole
            // IPv4 address.
            get { return (int)this.mAgentInfo.IPAddress.Address; }
        }

        /// <summary>
        /// Get the subnet mask of the physical interface which has joint of network.
        /// </summary>
        /// <value>The subnet mask (format int32)</value>
        public override int InterfaceSubnetInt32
        {
            get { return (int)this.mAgentInfo.SubnetMask.Address; }
        }

        /// <summary>
        /// Get the network status of the network.
        /// </summary>
        /// <value>The network status of the network.</value>
        public override NetworkStatus Status
        {
            get
            {
                // Start and Stop both map to Ready, so whether the agent is started does not by
                // itself block discovery.
                switch (this.mAgentInfo.State)
                {
                    case AutoIPState.Disappearance:
                        return NetworkStatus.NotConnect;
                    case AutoIPState.IpAddressChanged:
                        return NetworkStatus.IpAddressChanged;
                    case AutoIPState.Start:
                        return NetworkStatus.Ready;
                    case AutoIPState.Stop:
                        return NetworkStatus.Ready;
                    case AutoIPState.Unknown:
                        return NetworkStatus.Unknown;
                    case AutoIPState.Error:
                        return NetworkStatus.Error;
                    case AutoIPState.WaitStart:
                        return NetworkStatus.WaitStart;
                    // Any agent state not listed here is reported as Unknown rather than failing.
                    default:
                        return NetworkStatus.Unknown;
                }
            }
        }

        #endregion

        /// <summary>
        /// Throw <see cref="SysLibException"/>.
        /// </summary>
        /// <param name="innerException">Inner exception.</param>
        /// <exception cref="SysLibException">An error occurred in the system library.</exception>
        public static void ThrowException(Exception innerException)
        {
            // Rethrowing the inner exception lets the catch clauses below pick the error code by
            // its type; the method always ends by throwing a SysLibException.
            try
            {
                throw innerException;
            }
            catch (AutoIpAgentException ex)
            {
                // Agent errors carry their own detail code, which is passed through unchanged.
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.HarAgentError,
                    ex.Detail, ex.Message, ex);
            }
            catch (AutoIpNetworkException ex)
            {
                // Network errors are reported as NetNoModule, the same code used when the network
                // is not ready.
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.NetNoModule,
                    (int)ex.ErrorStatus, ex.Message, ex);
            }
            catch (AutoIpServiceException ex)
            {
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.HarServiceError,
                    (int)ex.ErrorStatus, ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as a service error with the fixed detail code
                // 769.
                throw new SysLibException(
                    MainErrorCode.DirectEthernetNetworkError, SubErrorCode.HarServiceError,
                    769, ex.Message, ex);
            }
        }
    }
}
