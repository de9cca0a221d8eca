using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// This class represents an USB network.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDiscoveryEvents))]
    [Guid("6BA24FDD-B1D8-4a57-8578-94F7305CA761")]
    public class UsbNetwork : IUsbNetwork, INetwork
    {
        /// <summary>
        /// This is the target UDP port number for the FINS protocol.
        /// </summary>
        private const int cUsbFinsPort = 2224;
        
        /// <summary>
        /// This member represents the agent object which is used to communicate with the PPP service.
        /// </summary>
        private Ppp.PppAgent mAgent;
        
        public event DiscoveryEventHandler DiscoveryFinished;
        public event NodeEventHandler NodeFound;
        
        /// <summary>
        /// This property returns the network name.
        /// </summary>
        public string Name
        {
            get { return mAgent.Name; }
        }

        /// <summary>
        /// This property returns the network description.
        /// </summary>
        public string Description
        {
            get { return mAgent.Description; }
        }

        /// <summary>
        /// Retrieves the IP address of the computer's interface to which this network is attached, in a dotted decimal string format.
        /// </summary>
        public string InterfaceAddress
        {
            get { return mAgent.GuestIPAddress.ToString(); }
        }

        /// <summary>
        /// Retrieves the subnet mask of the IP address assigned to the computer's interface to which this network is attached, in a dotted
        /// decimal string format (e.g. "255.255.255.0"). If the network is not active, 0.0.0.0 is returned.
        /// </summary>
        public string InterfaceSubnet
        {
            get
            {
                return Status == NetworkStatus.Active ? "255.255.255.255" : "0.0.0.0";
            }
        }

        /// <summary>
        /// Retrieves the IP address of the computer's interface to which this network is attached, encoded as a 32-bit integer.
        /// </summary>
        public Int32 InterfaceAddressInt32
        {
            get { return (Int32)mAgent.GuestIPAddress.Address; }
        }

        /// <summary>
        /// Retrieves the subnet mask of the IP address assigned to the computer's interface to which this network is attached,
        /// encoded as a 32-bit integer. If the network is not active, 0 is returned.
        /// </summary>
        public Int32 InterfaceSubnetInt32
        {
            get { return (Int32)IPAddress.Parse(InterfaceSubnet).Address; }
        }

        /// <summary>
        /// This constructor initializes this object with a service instance.
        /// </summary>
        /// <param name="agent"></param>
        public UsbNetwork(Ppp.PppAgent agent)
        {
            if (agent == null)
                throw new ArgumentNullException("agent");

            SysLibTrace.Trace(string.Format("UsbNetwork({0})", agent));
            mAgent = agent;
        }

        public void Refresh()
        {
            try
            {
                mAgent.Refresh();
            }
            catch (Ppp.PppException ex)
            {
                throw new SysLibException(MainErrorCode.Network, SubErrorCode.Ppp, (int)ex.ErrorInfo.DetailCode, ex.Message, ex);
            }
        }

        /// <summary>
        /// This method runs a network search of nodes on the network, which will end after a
        /// certain (default) amount of time. It is similar to start an async search, with the difference that the
        /// call to this method will block until the search is finished.
        /// </summary>
        /// <returns></returns>
        public INodeCollection DiscoverNodes()
        {
            return DiscoverNodes(NetworkWho.DefaultTimeout);
        }

        /// <summary>
        /// This method runs a synchronous network search of nodes on the network, waiting for a maximum
        /// amount of "timeout". It is similar to start an async search, with the difference
        /// that the call to this method will block until the search is finished.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public INodeCollection DiscoverNodes(long timeout)
        {
            SysLibTrace.Trace(string.Format("UsbNetwork.StartDiscovery({0})", timeout));

            // verify parameters
            if (timeout <= 0)
                throw new ArgumentOutOfRangeException("timeout");

            var timeoutms = (timeout > Int32.MaxValue ? Int32.MaxValue : (Int32)timeout);

            var discoveredNodes = new List<INode>();

            // this will issue discovery to an active CPU Unit, if any
            Refresh();

            // We can only search if the USB network is active, i.e. both the host and
            // the guest address are available.
            if (mAgent.Status == Ppp.PppAgentStatus.Active)
            {
                try
                {
                    // create a new network who service
                    var networkWho = new NetworkWho(mAgent.GuestIPAddress, IPAddress.Parse("255.255.255.255")); ;

                    // Start synchronous discovery
                    var node = networkWho.DiscoverSingleNode(timeoutms, mAgent.HostIPAddress, cUsbFinsPort);

                    if (node != null)
                    {
                        discoveredNodes.Add(node);

                        SysLibTrace.TraceInformation(string.Format("Found node {0}", DumpNode(node)));
                    }
                }
                catch (Exception ex)
                {
                    throw new SysLibException(MainErrorCode.Network, SubErrorCode.NetworkWho, 3, ex.Message, ex);
                }
            }
            else
            {
                SysLibTrace.TraceError(string.Format(Properties.Resources.ErrorNotConnected, Status));
                throw new SysLibException(MainErrorCode.Network, SubErrorCode.NoUnitConnected, 1, string.Format(Properties.Resources.ErrorNotConnected, Status));
            }

            return new NodeCollection(discoveredNodes);
        }

        private string DumpNode(INode node)
        {
            if (node == null)
                return "NULL";

            return string.Format("Name:{0}, Model:{1}, Ver:{2}, MAC:{3}, Port:{4}, Address:{5}, Link-Local:{6}, Subnet:{7}",
                node.Name,
                node.Model,
                node.Version,
                node.PhysicalAddress,
                node.Port,
                node.Address,
                node.LinkLocalAddress,
                node.SubnetMask);  
        }

        /// <summary>
        /// This method start an asynchronous network discovery.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            if (timeout <= 0)
                throw new ArgumentOutOfRangeException("timeout");

            SysLibTrace.Trace(string.Format("UsbNetwork.StartDiscovery({0},{1})", state, timeout));

            DiscoveryAsyncResult asyncResult = new DiscoveryAsyncResult(null, state, false);
            object[] args = new object[]{timeout, asyncResult};
            Thread currentThread = new Thread(new ParameterizedThreadStart(DoWork));
            currentThread.Start(args);
            return asyncResult;
        }

        private void DoWork(object obj)
        {
            object[] args = (object[])obj;
            AsyncDiscoverNodes((long)args[0], (DiscoveryAsyncResult)args[1]);
        }

        private void AsyncDiscoverNodes(long timeout, DiscoveryAsyncResult async)
        {
            var timeoutms = (timeout > Int32.MaxValue ? Int32.MaxValue : (Int32)timeout);

            // this will issue discovery to an active CPU Unit, if any
            try
            {
                mAgent.Refresh();

                // We can only search if the USB network is active, i.e. both the host and
                // the guest address are available.
                if (mAgent.Status == Ppp.PppAgentStatus.Active)
                {
                    try
                    {
                        // create a new network who service
                        var networkWho = new NetworkWho(mAgent.GuestIPAddress, IPAddress.Parse("255.255.255.255"));

                        // Start synchronous discovery. We can't do an async discovery here because
                        // the PPP guest ip address may not be active longer and we will get a WSAAddreatNotAvail error.
                        var node = networkWho.DiscoverSingleNode(timeoutms, mAgent.HostIPAddress, cUsbFinsPort);

                        NodeEventHandler nodeFound = NodeFound;
                        if (node != null && nodeFound != null)
                        {
                            SysLibTrace.TraceInformation(string.Format("Found node {0}", DumpNode(node)));

                            nodeFound(this, new NodeEventArgs(node, async.AsyncState));
                        }

                        async.OnCompleted();

                        RaiseDiscoveryFinished(async);
                    }
                    catch (Exception ex)
                    {
                        throw new SysLibException(MainErrorCode.Network, SubErrorCode.NetworkWho, 3, ex.Message, ex);
                    }
                }
                else
                {
                    SysLibTrace.TraceError(string.Format(Properties.Resources.ErrorNotConnected, Status));
                    throw new SysLibException(MainErrorCode.Network, SubErrorCode.NoUnitConnected, 1, string.Format(Properties.Resources.ErrorNotConnected, Status));
                }
            }
            catch (Exception ex)
            {
                SysLibTrace.TraceError(ex.Message);
                async.OnError(ex);

                RaiseDiscoveryFinished(async);
            }
        }

        private void RaiseDiscoveryFinished(DiscoveryAsyncResult async)
        {
            DiscoveryEventHandler handler = DiscoveryFinished;
            if (handler != null)
            {
                try
                {
                    handler(this, new DiscoveryEventArgs(async));
                }
                catch (Exception ex)
                {
                    SysLibTrace.TraceError(ex.Message);
                }
            }
        }

        public NetworkStatus Status
        {
            get
            {
                switch (mAgent.Status)
                {
                    case Ppp.PppAgentStatus.AddingIPAddress: return NetworkStatus.Adding;
                    case Ppp.PppAgentStatus.AddressAvail: return NetworkStatus.Disabled;
                    case Ppp.PppAgentStatus.Active: return NetworkStatus.Active;
                    case Ppp.PppAgentStatus.Activating: return NetworkStatus.Activating;
                    case Ppp.PppAgentStatus.Deactivating: return NetworkStatus.Deactivating;
                    case Ppp.PppAgentStatus.RemovingIPAddress: return NetworkStatus.Adding;
                    default: return NetworkStatus.Unknown;
                }
            }
        }

        /// <summary>
        /// This property represents the agent bound operative state.
        /// </summary>
        public bool Active
        {
            get { return mAgent.Active; }
        }

        public string Id
        {
            get
            {
                return mAgent.Name;
            }
        }

        public void Activate()
        {
            SysLibTrace.Trace("UsbNetwork.Activate()");
            throw new NotSupportedException();
        }

        public void Inactivate()
        {
            SysLibTrace.Trace("UsbNetwork.Inactivate()");
            throw new NotSupportedException();
        }

        public INodeCollection DiscoverNodes(string query)
        {
            throw new NotSupportedException();
        }

        public INodeCollection DiscoverNodes(long timeout, string query)
        {
            throw new NotSupportedException();
        }

        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query)
        {
            throw new NotSupportedException();
        }

        public INetworkProperties NetworkProperties
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
