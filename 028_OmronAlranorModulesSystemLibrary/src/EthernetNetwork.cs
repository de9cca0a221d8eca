/*
 * Represents one IPv4 Ethernet interface address as a discoverable network. It holds the
 * interface's name, description, address, mask, id and status as read-only values and hands node
 * discovery to the NetworkWho base. Timeouts are checked to be positive before discovery starts.
 * The query overloads pull an address= value out of the query, parse it, and discover against that
 * single target. The INetwork events are forwarded to the base events, so handlers added through
 * the interface are the ones the base discovery raises.
 */
namespace Omron.Alranor.Modules.SystemLibrary
{
    using System;
    using System.Collections.Generic;
	using System.Net;
    using System.Text.RegularExpressions;
	using System.Runtime.InteropServices;
    
    [ComSourceInterfaces(typeof(IDiscoveryEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9586E3D4-EAFD-401a-AA20-080B69A82E44")]
	public class EthernetNetwork : NetworkWho, IEthernetNetwork
	{
        private string mName;
        private string mDescription;
        private IPAddress mInterfaceAddress;
        private IPAddress mSubnetMask;
        private NetworkStatus mStatus;
        private string mId;

        // member for link local makes it easy to test
        protected bool mIsLinkLocal;

        /// <summary>
        /// Networks built this way report NetworkStatus.Active; the six-argument overload lets the
        /// browser create placeholder entries with Unknown or Inactive status.
        /// </summary>
        public EthernetNetwork(IPAddress ipaddress, IPAddress subnet, string name, string desc, string id)
			: base(ipaddress, subnet)
		{
            SysLibTrace.Trace(string.Format("EthernetNetwork({0},{1},{2},{3},{4})", ipaddress, subnet, name, desc, id));
            this.mName = name;
            this.mDescription = desc;
            this.mInterfaceAddress = ipaddress;
            this.mSubnetMask = subnet;
            this.mIsLinkLocal = false;
            this.mId = id;
            this.mStatus = NetworkStatus.Active;
		}

        public EthernetNetwork(IPAddress ipaddress, IPAddress subnet,  string name, string desc, string id, NetworkStatus status)
            : base(ipaddress, subnet)
        {
            SysLibTrace.Trace(string.Format("EthernetNetwork({0},{1},{2},{3},{4})", ipaddress, subnet, name, desc, id));
            this.mName = name;
            this.mDescription = desc;
            this.mInterfaceAddress = ipaddress;
            this.mSubnetMask = subnet;
            this.mIsLinkLocal = false;
            this.mId = id;
            this.mStatus = status;
        }

        public override INodeCollection DiscoverNodes(long timeout)
        {
            SysLibTrace.Trace(string.Format("EthernetNetwork.DiscoverNodes({0})", timeout));
            // This check runs before the try, so a zero or negative timeout surfaces as
            // ArgumentOutOfRangeException rather than being wrapped.
            if( 0 >= timeout ) {
                throw new ArgumentOutOfRangeException("timeout");
            }
            try {
                return base.DiscoverNodes(timeout);
            } catch(Exception e) {
                throw new SysLibException(
                      MainErrorCode.NetworkBrowser
                    , SubErrorCode.DiscoveryFault
                    , 3
                    , Omron.Alranor.Modules.SystemLibrary.Properties.Resources.ErrDiscovery + e.Message
                    , e);
            }
        }

        public override IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            SysLibTrace.Trace(string.Format("EthernetNetwork.StartDiscovery({0},{1})", state, timeout));
            if( 0 >= timeout ) {
                throw new ArgumentOutOfRangeException("timeout");
            }
            return base.StartDiscovery(state, timeout);
        }

        public virtual string Name
        {
            get { return this.mName; }
        }

        public virtual string Description
        {
            get { return this.mDescription; }
        }

        public virtual string InterfaceAddress
        {
            get { return this.mInterfaceAddress.ToString(); }
        }

        public virtual string InterfaceSubnet
        {
            get { return this.mSubnetMask.ToString(); }
        }

        // InterfaceAddress as Int32
        public virtual Int32 InterfaceAddressInt32
        {
            // IPAddress.Address packs the four IPv4 bytes in network order into a long, so the
            // last octet lands in the top byte; under an unchecked cast a last octet of 128 or
            // more gives a negative value.
            get { return (Int32)this.mInterfaceAddress.Address; }
        }

        // InterfaceSubnet as Int32
        public virtual Int32 InterfaceSubnetInt32
        {
            get { return (Int32)this.mSubnetMask.Address; }
        }

        public virtual NetworkStatus Status
        {
            get { return this.mStatus; }
        }

        public virtual bool Active
        {
            // Returns true regardless of mStatus, so placeholders built as Inactive or Unknown
            // still report true here.
            get { return true; }
        }

        public virtual string Id
        {
            get { return this.mId; }
        }

        /// <summary>
        /// Activation state cannot be changed through this class; this and the next two members
        /// always throw NotSupportedException.
        /// </summary>
        public virtual void Activate()
        {
            throw new NotSupportedException();
        }

        public virtual void Inactivate()
        {
            throw new NotSupportedException();
        }

        public virtual void Refresh()
        {
            throw new NotSupportedException();
        }

        public INodeCollection DiscoverNodes(string query)
        {
            // Uses the base DefaultTimeout, so all checks of the two-argument overload apply,
            // including ArgumentNullException for a null query.
            return DiscoverNodes(DefaultTimeout, query);
        }


        public INodeCollection DiscoverNodes(long timeout, string query)
        {
            SysLibTrace.Trace(string.Format("EthernetNetwork.StartDiscovery({0})", timeout));
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // Query check
            Dictionary<string, string> TmpQuery = ParseQuery(query);

            // address check
            IPAddress TargetAddress;
            try
            {
                TargetAddress = IPAddress.Parse(TmpQuery["address"]);
            }
            catch
            {
                throw new FormatException();
            }

            // From here every failure, including one from DiscoverSingleNode, is wrapped as
            // SysLibException; a null node gives an empty collection, not an error.
            try
            {
                List<INode> nodeList = new List<INode>();

                // Discovery
                INode node = DiscoverSingleNode(timeout, TargetAddress);
                if (node != null)
                {
                    nodeList.Add(node);
                }
                return new NodeCollection(nodeList);
            }
            catch (Exception e)
            {
                throw new SysLibException(
                      MainErrorCode.NetworkBrowser
                    , SubErrorCode.DiscoveryFault
                    , 3
                    , Omron.Alranor.Modules.SystemLibrary.Properties.Resources.ErrDiscovery + e.Message
                    , e);
            }
        }

        /// <summary>
        /// Maps each recognized key, of which address is the only one, to its value; keys absent
        /// from the query are simply missing, and an empty query gives an empty map.
        /// </summary>
        private Dictionary<string, string> ParseQuery(string query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            Dictionary<string, string> ret = new Dictionary<string, string>();
            var queryList = new[] { "address" };
            if (query != string.Empty)
            {
                foreach (string s in queryList)
                {
                    MatchCollection matchs = Regex.Matches(query, ".*" + s + "=(?<val>[^\\?\\&]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (matchs.Count > 0)
                    {
                        ret.Add(s, matchs[0].Groups["val"].Value);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same timeout and address checks as the synchronous query overload, then asynchronous
        /// discovery aimed at that one address; nothing here wraps exceptions.
        /// </summary>
        public IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query)
        {
            SysLibTrace.Trace(string.Format("EthernetNetwork.StartDiscovery({0},{1})", state, timeout));
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // Query check
            Dictionary<string, string> TmpQuery = ParseQuery(query);

            // address check
            IPAddress TargetAddress;
            try
            {
                TargetAddress = IPAddress.Parse(TmpQuery["address"]);
            }
            catch
            {
                throw new FormatException();
            }

            return base.StartDiscovery(state, timeout, TargetAddress);
        }

        public INetworkProperties NetworkProperties
        {
            // Always null.
            get { return null; }
        }

        /// <summary>
        /// Explicit INetwork implementation that forwards subscriptions to the base event, so
        /// interface subscribers receive what the base raises.
        /// </summary>
        event DiscoveryEventHandler INetwork.DiscoveryFinished
        {
            add { base.DiscoveryFinished += value; }
            remove { base.DiscoveryFinished -= value; }

        }

        event NodeEventHandler INetwork.NodeFound
        {
            add { base.NodeFound += value; }
            remove { base.NodeFound -= value; }
        }
    }
}
