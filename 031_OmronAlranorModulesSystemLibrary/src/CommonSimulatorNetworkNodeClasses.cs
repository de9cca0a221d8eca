using System;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Omron.Alranor.Modules.LocalDeviceBrowse;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// SimulatorNetworkBrowser.
    ///     You can get a Network collection. 
    /// </summary>
    public class SimulatorNetworkBrowser : INetworkBrowser 
    {
        /// <summary>
        /// The specified Network type is collected, and a Network collection is got.
        /// </summary>
        /// <remarks>The return value contains only Network matched with a specified Network type.</remarks>
        /// <param name="networkType">Network type of the simulator.</param>
        /// <returns>The Network collection.</returns>
        public NetworkCollection GetNetworks(string networkType)
        {
            // Passing false here means the all flag plays no part. Both overloads give the same
            // result.
            return GetNetworks(networkType, false);
        }

        /// <summary>
        /// The specified Network type is collected, and a Network collection is got. 
        /// There is the option to create an INetworkCollection which contains all Networks of any given type.
        /// </summary>
        /// <remarks>The return value contains only Network matched with a specified Network type.</remarks>
        /// <param name="networkType">Network type of the simulator.</param>
        /// <param name="all">Whether all the Networks of a given type are obtained.</param>
        /// <returns>The Network collection.</returns>
        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            if (networkType == null)
            {
                throw new ArgumentNullException("networkType");
            }
            // Empty is rejected separately from null so that null can report the parameter name.
            if (networkType == String.Empty)
            {
                throw new ArgumentException();
            }

            // The match is case-sensitive and exact. Any other non-empty type falls through to the
            // ArgumentException below.
            if (networkType.Equals("Local"))
            {
                List<INetwork> list = new List<INetwork>();
                // A new SimulatorNetwork is made on every call, so event handlers attached to one
                // returned network do not carry over to a later one.
                list.Add(new SimulatorNetwork());
                return new NetworkCollection(list);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// The Network type of the simulator is got.
        /// </summary>
        /// <returns>Network type of the simulator.</returns>
        public string[] GetNetworkTypes()
        {
            // The reported type text is fixed and does not depend on which devices are registered.
            string[] networkTypes = new string[] { "Simulator.Local" };
            return networkTypes;
        }
    }

    /// <summary>
    /// In the simulator, the Node information which has been discovered is retained.
    /// </summary>
    public class SimulatorDevice : INode
    {
        private Omron.Alranor.Modules.LocalDeviceBrowse.ILocalDeviceBrowseInfo mInfo;

        public SimulatorDevice(Omron.Alranor.Modules.LocalDeviceBrowse.ILocalDeviceBrowseInfo info)
        {
            // A device always wraps browse info, so every property below can read mInfo without a
            // null check.
            if (info == null) { throw new ArgumentNullException(); }

            mInfo = info;
        }

        /// <summary>
        ///     IP address of the node.
        /// </summary>
        public string LinkLocalAddress { get { return mInfo.LinkLocalIPAddress; } }

        /// <summary>
        ///     Value converting the IP address of the node into Int32
        /// </summary>
        public int LinkLocalAddressInt32 { get { return AddressToInt32(LinkLocalAddress); } }

        /// <summary>
        ///     IP address of the node.
        /// </summary>
        public string Address { get { return mInfo.IPAddress; } }

        /// <summary>
        ///     Value converting the IP address of the node into Int32
        /// </summary>
        public int AddressInt32 { get { return AddressToInt32(Address); } }

        /// <summary>
        ///     The value obtained by converting the IP Address into the value of Int32.
        /// </summary>
        /// <param name="address">IP address</param>
        /// <returns>The value obtained by converting the IP Address into the value of Int32.</returns>
        private int AddressToInt32(string address)
        {
            IPAddress ip;
            // A null address is swapped for an empty string so TryParse fails on it and the result
            // is 0 rather than an exception.
            string convertStr = "";
            if (address != null)
            {
                convertStr = address;
            }
            if (IPAddress.TryParse(convertStr, out ip))
            {
                return (int)ip.Address;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        ///     Subnet mask of the node.
        /// </summary>
        public string SubnetMask { get { return mInfo.SubnetMask; } }

        /// <summary>
        ///     Value converting the subnet mask of the node into Int32
        /// </summary>
        public int SubnetMaskInt32 { get { return AddressToInt32(SubnetMask); } }

        /// <summary>
        ///     The MAC address of the node
        /// </summary>
        public string PhysicalAddress { get { return mInfo.PhysicalAddress; } }

        /// <summary>
        ///     The node name
        /// </summary>
        public string Name { get { return mInfo.Name; } }

        /// <summary>
        ///     The model of the node.
        /// </summary>
        public string Model { get { return mInfo.Model; } }

        /// <summary>
        ///     The version of the node.
        /// </summary>
        public string Version { get { return mInfo.UnitVersion; } }

        /// <summary>
        ///     Port number of the node.
        /// </summary>
        public ushort Port
        {
            get
            {
                ushort ret = 0;
                // TryParse leaves ret at 0 on failure, so a null, non-numeric or over-65535 port
                // string is reported as port 0.
                UInt16.TryParse(mInfo.Port, out ret);
                return ret;
            }
        }

        /// <summary>
        ///     The property of the node.
        /// </summary>
        public INodeProperties NodeProperties { get { return null; } }

        /// <summary>
        ///     Serial number of the node.
        /// </summary>
        public string SerialNumber { get { throw new NotSupportedException(); } }

    }

    /// <summary>
    /// SimulatorNetwork
    ///     You can discover the node by the simulator.
    /// </summary>
    [ComSourceInterfaces(typeof(IDiscoveryEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("01288468-E078-4e71-8C41-E66316925844")]
    public class SimulatorNetwork : INetwork
    {
        /// <summary>
        ///     The name of the Network.
        /// </summary>
        public string Name { get { return "NEX Local Simulator"; } }

        /// <summary>
        ///     The ID of the Network.
        /// </summary>
        public string Id { get { return "NEX Local Simulator"; } }

        /// <summary>
        ///     The description of the Network.
        /// </summary>
        public string Description { get { return "NEX Local Simulator"; } }

        /// <summary>
        ///     The IP address of the interface for discovering the Node.
        /// </summary>
        public string InterfaceAddress { get { return "127.0.0.1"; } }

        /// <summary>
        ///     The subnet mask of the interface for discovering the node.
        /// </summary>
        public string InterfaceSubnet { get { return "255.255.255.255"; } }

        /// <summary>
        ///     Value converting the IP address of the interface for discovering the node into Int32
        /// </summary>
        public int InterfaceAddressInt32 { get { return (int)IPAddress.Parse(InterfaceAddress).Address; } }

        /// <summary>
        ///     Value converting the Subnet of the interface for discovering the node into Int32
        /// </summary>
        public int InterfaceSubnetInt32 { get { return (int)IPAddress.Parse(InterfaceSubnet).Address; } }

        /// <summary>
        ///     Whether the Network is operating.
        /// </summary>
        public bool Active { get { return true; } }

        /// <summary>
        ///     Network which is operating in the simulator.
        /// </summary>
        public void Activate()
        {
            // The simulated network is always active, so it cannot be switched on here.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Network whose operation has stopped in the simulator.
        /// </summary>
        public void Inactivate()
        {
           // The simulated network cannot be stopped; Active and Status always report it running.
           throw new NotSupportedException();
        }

       /// <summary>
        ///     Node on the same interface as the interface to which the server is joined is searched synchronously.
        /// </summary>
        /// <remarks>Simulator discovers Local Device Browse information.</remarks>
        /// <returns>The collection of the discovered module. When it fails to discover, Nothing is returned.</returns>
        public INodeCollection DiscoverNodes()
        {
            List<INode> nodes = new List<INode>();
            ILocalDeviceBrowseService service = LocalDeviceBrowseServiceManager.GetService();
            // With no browse service the result is an empty collection, never null.
            if (service != null)
            {
                // Every enumerated entry becomes one node, in the order the service yields them.
                // Duplicates are not filtered.
                foreach (ILocalDeviceBrowseInfo info in service.EnumLocalDeviceBrowseInfo())
                {
                    nodes.Add(new SimulatorDevice(info));
                }
            }

            // The collection is built from a fresh list on each call, so later calls do not change
            // nodes returned earlier.
            return new NodeCollection(nodes);
        }

        /// <summary>
        ///     Note on the same interface as the interface to which the server is joined is searched synchronously, and it sets to specify time when it generates Timeout.
        /// </summary>
        /// <param name="timeout">Timeout time before searching appears; in milliseconds.</param>
        /// <returns>The collection of the discovered Node. When it fails to discover, Nothing or an empty collection is returned (implementation is different every CPU Unit).</returns>
        public INodeCollection DiscoverNodes(long timeout)
        {
            // The timeout is ignored; the local enumeration runs to the end just as the overload
            // without a timeout does.
            return this.DiscoverNodes();
        }

        /// <summary>
        ///     When search is completed, the event occurs.
        /// </summary>
        public event DiscoveryEventHandler DiscoveryFinished;

        /// <summary>
        ///     When Node is found with search, the event occurs.
        /// </summary>
        public event NodeEventHandler NodeFound;

        /// <summary>
        ///     Node on the same interface as the interface to which the server is joined is searched synchronously.
        /// </summary>
        /// <remarks>Simulator discovers Local Device Browse information.</remarks>
        /// <param name="state">The parameter given by a user.</param>
        /// <param name="timeout">Timeout time before searching appears; in milliseconds.</param>
        /// <returns>The information of asynchronous processing.</returns>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            // Any negative timeout is rejected. Beyond this check the value is never used to limit
            // the search.
            if (timeout < 0 || timeout == -1)
            {
                throw new ArgumentException("timeout");
            }


            // State is formatted with its ToString, and null shows as empty text.
            SysLibTrace.Trace(String.Format("SimulatorNetwork.StartDiscovery({0},{1})", state, timeout));

            //Perform asynchronous processing.
            DiscoveryAsyncResult async = new DiscoveryAsyncResult((AsyncCallback)null, state);
            object[] parameter = new object[] { timeout, async };
            // Each call starts its own thread, so NodeFound and DiscoveryFinished are raised on
            // that thread, not on the caller's. Handlers must marshal to a UI thread themselves.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(DoWork));
            thread.Start(parameter);

            return async;
        }

        private void DoWork(object obj)
        {
            // The array layout must match the one built in StartDiscovery: the timeout boxed as
            // long at index 0 and the async result at index 1.
            object[] parameter = (object[])obj;
            // Unboxing must be to long exactly, since the value was boxed as long.
            long timeout = (long)parameter[0];
            DiscoveryAsyncResult async = (DiscoveryAsyncResult)parameter[1];
            AsyncDiscoverNodes(timeout, async);
        }

        private void AsyncDiscoverNodes(long timeout, DiscoveryAsyncResult async)
        {
            ILocalDeviceBrowseService service = LocalDeviceBrowseServiceManager.GetService();

            if (service != null)
            {
                foreach( ILocalDeviceBrowseInfo info in service.EnumLocalDeviceBrowseInfo() )
                {
                    // The handler is checked for each device, so a node is only built and traced
                    // while someone is subscribed. Devices enumerated with no subscriber are
                    // dropped.
                    NodeEventHandler nodeFound = NodeFound;
                    if (nodeFound != null)
                    {
                        INode dumm = new SimulatorDevice(info);
                        // The caller's state object from StartDiscovery travels with every found
                        // node through AsyncState.
                        nodeFound(this, new NodeEventArgs( dumm, async.AsyncState));
                        SysLibTrace.TraceInformation(String.Format("Found node {0}", DumpNode(dumm)));
                    }
                }
            }

            //Is complete.
            async.OnCompleted();
            // Completion is signalled before DiscoveryFinished is raised, so anyone waiting on the
            // result is released first. Finished handlers then see a result that is already
            // complete.
            DiscoveryEventHandler discoveryFinished = DiscoveryFinished;
            if (discoveryFinished != null)
            {
                discoveryFinished(this, new DiscoveryEventArgs(async));
                SysLibTrace.TraceInformation(String.Format("Finished {0}", async.Result));
            }
        }

        private string DumpNode(INode node)
        {
            // Tracing a missing node writes "NULL" instead of failing the format.
            if (node == null) { return "NULL"; }
            string message = "Name:{0}, Model:{1}, Ver:{2}, MAC:{3}, Port:{4}, Address:{5}, Link-Local:{6}, Subnet:{7}";
            // Port is formatted as a number, so a port that failed to parse shows as 0.
            return String.Format(message, node.Name, node.Model, node.Version, node.PhysicalAddress, node.Port, node.Address, node.LinkLocalAddress, node.SubnetMask);
        }

        /// <summary>
        ///     Repeat the update of the list of the network interfaces and the discovered node synchronously, and renew it.
        /// </summary>
        public void Refresh()
        {
            // Nothing is cached, because each discovery enumerates the service anew. Refresh is
            // therefore not offered.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Status of the Network
        /// </summary>
        public NetworkStatus Status { get { return NetworkStatus.Active; } }

        #region Properties

        /// <summary>
        ///     Network is a specific Node that is only searched.
        /// </summary>
        /// <param name="query">The inquiry.</param>
        public INodeCollection DiscoverNodes(string query)
        {
            // Query-based discovery is not offered by the simulator.
            throw new NotSupportedException();
    }

        /// <summary>
        ///     With Network, you specify a specific Node to be searched and you set the Timeout time.
        /// </summary>
        /// <param name="timeout">The timeout time.</param>
        /// <param name="query">The inquiry.</param>
        public INodeCollection DiscoverNodes(long timeout, string query)
        {
            // Query-based discovery with a timeout is not offered either.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     When Network completes discovery,the event occurs.
        ///     You specify a specific Node.
        /// </summary>
        /// <param name="state">The parameter given by a user.</param>
        /// <param name="timeout">The timeout time.</param>
        /// <param name="query">The inquiry.</param>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query)
        {
            // Background discovery is only available without a query.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     The properties of the current Network.
        /// </summary>
        public INetworkProperties NetworkProperties { get { return null; } }

        #endregion
    }
}
