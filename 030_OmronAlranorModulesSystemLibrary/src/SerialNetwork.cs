using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Omron.Alranor.Modules.Messaging;
using Omron.Alranor.Modules.Serial;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// Provides the interface for Serial device discovery and network status
    /// detection management.
    /// </summary>
    public class SerialNetworkBrowser : INetworkBrowser
    {
        #region Methods

        /// <summary>
        /// Discover all available Serial groups.
        /// </summary>
        /// <param Name="networkType">The type of network to discover; should be
        /// one of the values returned by GetNetworkTypes().</param>
        /// <returns>An instance of the NetworkCollection which inherits IList and
        /// IEnumerable.
        /// Each item is an instance of the INetwork which stores the serial
        /// interface information.
        /// </returns>
        public NetworkCollection GetNetworks(string networkType)
        {
            SysLibTrace.Trace(string.Format("SerialNetworkBrowser.GetNetworks({0})", networkType));

            return this.GetNetworks(networkType, false);
        }

        /// <summary>
        /// Discover all available Serial groups.
        /// </summary>
        /// <param Name="networkType">The type of network to discover; should be
        /// one of the values returned by GetNetworkTypes().</param>
        /// <param Name="all">true to include all available networks; otherwise
        /// false.</param>
        /// <returns>An instance of the NetworkCollection which inherits IList and
        /// IEnumerable.
        /// Each item is an instance of the INetwork which stores the serial
        /// interface information.
        /// </returns>
        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            SysLibTrace.Trace(string.Format("SerialNetworkBrowser.GetNetworks({0},{1})", networkType, all));

            if (null == networkType)
            {
                throw new ArgumentNullException("networkType");
            }

            string groupName = networkType;

            List<INetwork> networks = new List<INetwork>();

            try
            {
                SerialService service = new SerialService();

                foreach (SerialAgent agent in service.GetAgents(groupName, all))
                {
                    networks.Add(new SerialNetwork(agent));
                }
            }
            catch (SerialException ex)
            {
                throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.NETWORK_STATUS,
                    ex.ErrorInfo.DetailCode, ex.Message, ex);
            }

            return new NetworkCollection(networks.OrderBy(network => network.InterfaceAddressInt32).ToList());
        }

        /// <summary>
        /// Discover all the types of Serial networks available.
        /// </summary>
        /// <returns>An array of strings where each string provides the type of a
        /// network.</returns>
        public string[] GetNetworkTypes()
        {
            SysLibTrace.Trace("SerialNetworkBrowser.GetNetworkTypes()");

            List<string> list = new List<string>();

            try
            {
                SerialService service = new SerialService();

                foreach (string type in service.GetGroups())
                {
                    list.Add("Serial." + type);
                }
            }
            catch (SerialException ex)
            {
                throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.NETWORK_STATUS,
                    ex.ErrorInfo.DetailCode, ex.Message, ex);
            }

            return list.ToArray();
        }

        #endregion
    }

#region SerialNetwork

    /// <summary>
    /// Contains information about a specific serial interface connected to a host.
    /// </summary>
    /// <seealso cref="Omron.Alranor.Modules.SystemLibrary.ISerialNetwork" />
    /// <seealso cref="Omron.Alranor.Modules.SystemLibrary.INetwork" />
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("99E38357-03F3-41a6-99DC-EAC9A85BC7D7")]
    [ComSourceInterfaces(typeof(IDiscoveryEvents))]
    public class SerialNetwork : ISerialNetwork
    {
        #region Constants
        private const byte MRC = 0x02;
        private const byte SRC = 0x41;
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the search asynchronous operation has completed.
        /// </summary>
        public event DiscoveryEventHandler DiscoveryFinished;
        /// <summary>
        /// Occurs when a node was found.
        /// </summary>
        public event NodeEventHandler NodeFound;

        #endregion

        #region Variables
        private IConnection connection;
        private SerialAgent mAgent;
        private readonly object discoverLock = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SerialNetwork class.
        /// </summary>
        /// <param Name="agent">The agent the serial interface belongs to.</param>
        public SerialNetwork(SerialAgent agent)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            SysLibTrace.Trace(string.Format("SerialNetwork({0})", agent));

            mAgent = agent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The name of the serial interface.
        /// </summary>
        /// <value>The name of the serial interface.</value>
        public string Name
        {
            get
            {
                return mAgent.Name;
            }
        }

        /// <summary>
        /// The description of the network interface.
        /// </summary>
        /// <value>The description of the network interface.</value>
        public string Description
        {
            get
            {
                return mAgent.Description;
            }
        }

        /// <summary>
        /// Gets the port name of the serial interface.
        /// </summary>
        /// <value>The port name of the serial interface.
        /// </value>
        public string InterfaceAddress
        {
            get
            {
                return mAgent.PortName;
            }
        }

        /// <summary>
        /// Gets the subnet mask of the network interface card.
        /// </summary>
        /// <value>Always "0.0.0.0" for a serial interface.
        /// </value>
        public string InterfaceSubnet
        {
            get
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Gets the port number of the serial interface.
        /// </summary>
        /// <value>The port number, or 0 if the port name holds none.</value>
        public int InterfaceAddressInt32
        {
            get
            {
                int port = 0;
                try
                {
                    port = int.Parse(mAgent.PortName.ToUpperInvariant().Replace("COM",String.Empty));
                }
                catch
                {
                    
                }
                return port;
            }
        }

        /// <summary>
        /// Gets the subnet mask of the network interface card as a 32 bit integer.
        /// </summary>
        /// <value>Always 0 for a serial interface.</value>
        public int InterfaceSubnetInt32
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Refreshes the state of the serial interface.
        /// </summary>
        public void Refresh()
        {
            try
            {
                mAgent.Refresh();
            }
            catch (SerialException ex)
            {
                throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.NETWORK_STATUS,
                    ex.ErrorInfo.DetailCode, ex.Message, ex);
            }
        }

        /// <summary>
        /// Discovers the nodes synchronously.
        /// </summary>
        /// <returns>
        /// An instance of the NodeCollection which inherits IList and IEnumerable.
        /// Each item is an instance of the INode which stores node information such as
        /// model, version and serial number.
        /// </returns>
        public INodeCollection DiscoverNodes()
        {
            return this.DiscoverNodes((long)NxrSystem.DefaultTimeout);
        }

        /// <summary>
        /// Discovers the nodes synchronously.
        /// </summary>
        /// <param Name="timeout">Maximum allowable time in ms for which to search for nodes in the network.</param>
        /// <returns>
        /// An instance of the NodeCollection which inherits IList and IEnumerable.
        /// Each item is an instance of the INode which stores node information such as
        /// model, version and serial number.
        /// </returns>
        public INodeCollection DiscoverNodes(long timeout)
        {
            SysLibTrace.Trace(string.Format("SerialNetwork.DiscoverNodes({0})", timeout));

            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            List<INode> nodes = new List<INode>();

            this.Refresh();

            if (this.Status == NetworkStatus.Connected)
            {
                try
                {
                    INode node = this.DiscoverNode(timeout);

                    nodes.Add(node);

                    SysLibTrace.TraceInformation(string.Format("Found node {0}", this.DumpNode(node)));

                }
                catch (Exception e)
                {
                    throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.LINK_STATUS, 3, e.Message, e);
                }
            }
            else
            {
                SysLibTrace.TraceError(string.Format(Properties.Resources.ErrorNotConnected, this.Status));

                throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.ADAPTER_CONTROL, 1, string.Format(Properties.Resources.ErrorNotConnected, this.Status));
            }

            return new NodeCollection(nodes);
        }

        /// <summary>
        /// Discovers the nodes asynchronously.
        /// </summary>
        /// <param Name="state">Used to pass custom arguments.</param>
        /// <param Name="timeout">Maximum allowable time in ms for which to search for nodes in the network.</param>
        /// <returns>
        /// An instance of the IDiscoveryAsyncResult object which doubles up as a status object to enable the call to be monitored for completion.
        /// </returns>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            SysLibTrace.Trace(string.Format("SerialNetwork.StartDiscovery({0},{1})", state, timeout));

            DiscoveryAsyncResult async = new DiscoveryAsyncResult(null, state, false);
            object[] args = new object[2] { timeout, async };
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.DoWork));

            thread.Start(args);

            return async;
        }

        #endregion

        #region Private Methods/Implementation

        private void DoWork(object obj)
        {
            object[] args = (object[])obj;
            this.AsyncDiscoverNodes((long)args[0], (DiscoveryAsyncResult)args[1]);
        }

        private void AsyncDiscoverNodes(long timeout, DiscoveryAsyncResult async)
        {
            try
            {
                mAgent.Refresh();

                if (this.Status == NetworkStatus.Connected)
                {
                    try
                    {
                        INode node = this.DiscoverNode(timeout);

                        NodeEventHandler nodeFound = this.NodeFound;
                        if (nodeFound != null)
                        {
                            SysLibTrace.TraceInformation(string.Format("Found node {0}", DumpNode(node)));

                            // Now raise the event that we found a node.
                            nodeFound(this, new NodeEventArgs(node, async.AsyncState));
                        }

                        async.OnCompleted();

                        this.RaiseDiscoveryFinished(async);
                    }
                    catch(Exception ex)
                    {
                        throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.LINK_STATUS, 3, ex.Message, ex);
                    }
                }
                else
                {
                    SysLibTrace.TraceError(string.Format(Properties.Resources.ErrorNotConnected, this.Status));

                    throw new SysLibException(MainErrorCode.InternalError, SubErrorCode.ADAPTER_CONTROL, 1, string.Format(Properties.Resources.ErrorNotConnected, this.Status));
                }
            }
            catch (Exception e)
            {
                SysLibTrace.TraceError(e.Message);
                async.OnError(e);

                this.RaiseDiscoveryFinished(async);
            }
        }

        private void RaiseDiscoveryFinished(DiscoveryAsyncResult async)
        {
            DiscoveryEventHandler handler = this.DiscoveryFinished;
            if (handler != null)
            {
                try
                {
                    handler(this, new DiscoveryEventArgs(async));
                }
                catch (Exception e)
                {
                    SysLibTrace.TraceError(e.Message);
                }
            }
        }

        /// <summary>
        /// The network status in terms of the serial interface installed on the host.
        /// </summary>
        /// <value>The network status.</value>
        public NetworkStatus Status
        {
            get
            {
                switch (mAgent.Status)
                {
                    case SerialAgentStatus.Opened:
                    case SerialAgentStatus.Idle:
                        return NetworkStatus.Connected;
                    case SerialAgentStatus.Disconnected:
                        return NetworkStatus.NotConnected;
                    case SerialAgentStatus.Uninstalled:
                        return NetworkStatus.NotRecognized;
                    case SerialAgentStatus.Rejected:
                        return NetworkStatus.Disabled;
                    default:
                        return NetworkStatus.Unknown;
                }
            }
        }

        /// <summary>
        /// Gets the id of the network interface.
        /// </summary>
        /// <value>The id of the network interface.</value>
        public string Id
        {
            get
            {
                return mAgent.Name;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether a network adapter is active.
        /// </summary>
        /// <value><c>true</c> if the network is active; otherwise
        /// <c>false</c>.</value>
        public bool Active
        {
            get
            {
                return mAgent.Active;
            }
        }

        /// <summary>
        /// Not supported for a serial interface.
        /// </summary>
        public void Activate()
        {
            SysLibTrace.Trace(string.Format("SerialNetwork.Activate()"));

            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported for a serial interface.
        /// </summary>
        public void Inactivate()
        {
            SysLibTrace.Trace(string.Format("SerialNetwork.Inactivate()"));

            throw new NotSupportedException();
        }

        /// <summary>
        /// Discovers the nodes. Not supported for a serial interface.
        /// </summary>
        /// <param Name="query">
        /// The query strings to specify the nodes to search.
        /// </param>
        public INodeCollection DiscoverNodes(string query)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Discovers the nodes. Not supported for a serial interface.
        /// </summary>
        /// <param Name="timeout">
        /// Maximum allowable time in ms for which to search for nodes in the network.
        /// </param>
        /// <param Name="query">
        /// The query strings to specify the nodes to search.
        /// </param>
        public INodeCollection DiscoverNodes(long timeout, string query)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the discovery. Not supported for a serial interface.
        /// </summary>
        /// <param Name="state">
        /// Used to pass custom arguments.
        /// </param>
        /// <param Name="timeout">
        /// Maximum allowable time in ms for which to search for nodes in the network.
        /// </param>
        /// <param Name="query">
        /// The query strings to specify the nodes to search.
        /// </param>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// NetworkClass Specific Properties.
        /// </summary>
        /// <value>The network properties.</value>
        public INetworkProperties NetworkProperties
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region Discover Logic
        private INode DiscoverNode(long timeout)
        {
            SysLibTrace.Trace(string.Format("SerialNetwork.DiscoverNode({0})", timeout));

            INode node = null;

            lock (this.discoverLock)
            try
            {
                this.Connect(timeout);

                string model = this.GetModel(timeout);
                string version = this.GetUnitVersion(timeout);
                string sn = this.GetSerialNumber(timeout);

                node = new SerialNode(model, version, sn);

                SysLibTrace.TraceInformation(string.Format("Found node {0}", this.DumpNode(node)));

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Close();
            }

            return node;
        }
        private string GetModel(long timeout)
        {
            byte[] cmd = this.CreateNasCommand(ReadTarget.Model);
            byte[] data = this.GetData(this.Request(cmd, timeout).GetBytes());
            char[] trim = new char[] { ' ' };
            string model = System.Text.Encoding.ASCII.GetString(data);
            return model.TrimEnd(trim);
        }
        private string GetUnitVersion(long timeout)
        {
            byte[] cmd = this.CreateNasCommand(ReadTarget.Version);
            byte[] data = this.GetData(this.Request(cmd, timeout).GetBytes());
            string version = string.Empty;
            for (int i = 1; i <= 3; i++)
            {
                if (i != 1)
                {
                    version = version + ".";
                }
                string hexstring = data[data.Length - i].ToString("X");
                version = version + hexstring;
            }
            return version;
        }
        private string GetSerialNumber(long timeout)
        {
            byte[] cmd = this.CreateNasCommand(ReadTarget.SerialNumber);
            byte[] data = this.GetData(this.Request(cmd, timeout).GetBytes());
            uint v = BitConverter.ToUInt32(data, 0);
            return v.ToString("X8");
        }
        private byte[] GetData(byte[] response)
        {
            if (response == null)
            {
                throw new ArgumentNullException();
            }

            byte[] body = this.GetBody(response);
            int bodyLength = 0;

            if (body == null)
            {
                throw new ArgumentException("Response data is invalid.");
            }
            if (body.Length < 16)
            {
                throw new ArgumentException("Response data length is not enough.");
            }
            if (body[6] != MRC || body[7] != SRC)
            {
                throw new ArgumentException("Response MRC/SRC is not 2840.");
            }
            if ((body[8] != 0) || (body[9] != 0))
            {
                throw new ArgumentException("Response is error.");
            }

            byte[] result = null;

            try
            {
                bodyLength = BitConverter.ToInt16(body, 14);
                result = new byte[bodyLength];
                Array.Copy(body, 16, result, 0, result.Length);
            }
            catch
            {
                throw new ArgumentException("GetData is error.");
            }

            return result;
        }

        private void Connect(long timeout)
        {
            int Timeout = (timeout > int.MaxValue) ? int.MaxValue : (int)timeout;
            this.connection = ConnectionFactory.CreateInstance("nxr://0/;protocol=toolbus");
            this.connection.Timeout = Timeout;
            this.connection.Connect();
        }

        private IResponse Request(byte[] command, long timeout)
        {
            if (this.connection == null)
            {
                throw new InvalidOperationException();
            }

            return this.connection.Request(command, 0);
        }

        private void Close()
        {
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection = null;
            }
        }

        private string DumpNode(INode node)
        {
            if (node == null)
            {
                return "NULL";
            }

            return string.Format("Name:{0}, Model:{1}, Ver:{2}, MAC:{3}, Port:{4}, Address:{5}, Link-Local:{6}, Subnet:{7}, SerialNumber:{8}",
                node.Name, node.Model, node.Version, node.PhysicalAddress, node.Port, node.Address, node.LinkLocalAddress, node.SubnetMask, node.SerialNumber);
        }

        private enum ReadTarget
        {
            Model,
            Version,
            SerialNumber
        }

        private byte[] CreateNasCommand(ReadTarget target)
        {
            byte[] NAS_COMMAND = new byte[]
                              // Length
                                { 0x1C, 0x00, 
                              // Route Path
                                0x01, 0x00, 0x00, 0x00,
                             // Command Header
                                0x0A, 0x08, 0x10, 0x00, 0x02, 0x00, 0x00, 0x00,
                                0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0x00,
                                0x06, 0x00,
                             // MRC, SRC
                                0x02, 0x41,
                             // Read target
                                0x00, 0x10, 0x00,
                                0x00
                                };
            if (target == ReadTarget.Model)
            {
                NAS_COMMAND[26] = 0x00;
                NAS_COMMAND[27] = 0x10;
                NAS_COMMAND[28] = 0x02;
            }
            else if (target == ReadTarget.Version)
            {
                NAS_COMMAND[26] = 0x00;
                NAS_COMMAND[27] = 0x10;
                NAS_COMMAND[28] = 0x06;
            }
            else if (target == ReadTarget.SerialNumber)
            {
                NAS_COMMAND[26] = 0x00;
                NAS_COMMAND[27] = 0x10;
                NAS_COMMAND[28] = 0x07;
            }

            return NAS_COMMAND;
        }

        private uint GetHeaderSize(byte[] data)
        {
            ushort path = this.GetRoutePathSize(data);

            if (path + 8 > data.Length)
            {
                return (uint)data.Length;
            }

            return path + (uint)8;
        }

        private byte[] GetBody(byte[] data)
        {
            if (data.Length <= 1)
            {
                throw new ArgumentException("data length is not enough.");
            }

            uint length = data[0] + (data[1] * (uint)256) + 2;

            byte[] result = null;

            if (length == data.Length)
            {
                uint bodyLength = 0;
                uint headerLength = this.GetHeaderSize(data);

                if (headerLength < length)
                {
                    bodyLength = length - headerLength;

                    result = new byte[bodyLength];
                    Array.Copy(data, headerLength, result, 0, bodyLength);
                }
            }

            return result;
        }

        private ushort GetRoutePathSize(byte[] data)
        {
            if (data.Length <= 6)
            {
                throw new ArgumentException("data length is not enough.");
            }

            return data[6];
        }
        #endregion
    }
#endregion

    public class SerialNode : NodeBase, INode
    {
        private string serialNumber = string.Empty;

        /// <summary>
        /// Initializes a new instance of the SerialNode class.
        /// </summary>
        /// <param Name="model">The node's model.</param>
        /// <param Name="version">The node's unit version.</param>
        /// <param Name="serialNo">The node's serial number.</param>
        public SerialNode(string model, string version, string serialNo)
            : base(string.Empty, model, version, (ushort)0, "0.0.0.0")
        {
            this.serialNumber = serialNo;
        }

        /// <summary>
        /// The node's link-local address.
        /// </summary>
        /// <value>Always "0.0.0.0" for a serial node.</value>
        public override string LinkLocalAddress
        {
            get { return "0.0.0.0"; }
        }

        /// <summary>
        /// The node's link-local address as a 32 bit integer.
        /// </summary>
        /// <value>Always 0 for a serial node.</value>
        public override int LinkLocalAddressInt32
        {
            get { return 0; }
        }

        /// <summary>
        /// The node's address.
        /// </summary>
        /// <value>Always "0.0.0.0" for a serial node.</value>
        public override string Address
        {
            get { return "0.0.0.0"; }
        }

        /// <summary>
        /// The node's address as a 32 bit integer.
        /// </summary>
        /// <value>Always 0 for a serial node.</value>
        public override int AddressInt32
        {
            get { return 0; }
        }

        /// <summary>
        /// The node's subnet mask.
        /// </summary>
        /// <value>Always "0.0.0.0" for a serial node.</value>
        public override string SubnetMask
        {
            get { return "0.0.0.0"; }
        }

        /// <summary>
        /// The node's subnet mask as a 32 bit integer.
        /// </summary>
        /// <value>Always 0 for a serial node.</value>
        public override int SubnetMaskInt32
        {
            get { return 0; }
        }

        /// <summary>
        /// The node's serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public override string SerialNumber
        {
            get { return this.serialNumber; }
        }

        /// <summary>
        /// NodeClass Specific Properties.
        /// </summary>
        /// <value>The node properties.</value>
        public INodeProperties NodeProperties
        {
            get { throw new NotSupportedException(); }
        }
    }
}
