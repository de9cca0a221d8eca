using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// State of a network. Each kind reports its own names; those that mean the same to a caller
    /// share one value: a network that can be searched is Connected (Ethernet and USB say Active,
    /// DirectEthernet says Ready), one whose link is gone is Disconnected, one being brought up is
    /// Connecting.
    /// </summary>
    public enum NetworkStatus
    {
        Connected = 0,
        Active = Connected,
        Ready = Connected,
        Disconnected = 1,
        NotConnect = Disconnected,
        NotConnected = Disconnected,
        Connecting = 2,
        WaitStart = Connecting,
        Activating = Connecting,
        Adding = Connecting,
        Suspend = 3,
        Disabled = 4,
        Unknown = 5,
        Error = 6,
        IpAddressChanged = 7,
        Inactive = 8,
        Invalid = 9,
        NotRecognized = 10,
        Deactivating = 11,
    }

    public enum DiscoveryResult
    {
        Running,
        Completed,
        Aborted,
        Error,
    }

    public delegate void NodeEventHandler(object sender, INodeEventArgs e);
    public delegate void DiscoveryEventHandler(object sender, IDiscoveryEventArgs e);

    public interface INodeEventArgs
    {
        INode Node { get; }
        object AsyncState { get; }
    }

    public interface IDiscoveryEventArgs
    {
        object AsyncState { get; }
        DiscoveryResult Result { get; }
        Exception Error { get; }
    }

    public class NodeEventArgs : EventArgs, INodeEventArgs
    {
        private INode mNode;
        private object mAsyncState;

        public NodeEventArgs(INode node, object asyncState)
        {
            mNode = node;
            mAsyncState = asyncState;
        }

        public INode Node { get { return mNode; } }
        public object AsyncState { get { return mAsyncState; } }
    }

    public class DiscoveryEventArgs : EventArgs, IDiscoveryEventArgs
    {
        private IDiscoveryAsyncResult mAsync;

        public DiscoveryEventArgs(IDiscoveryAsyncResult async)
        {
            mAsync = async;
        }

        public object AsyncState { get { return mAsync.AsyncState; } }
        public DiscoveryResult Result { get { return mAsync.Result; } }
        public Exception Error { get { return mAsync.Error; } }
    }

    /// <summary>
    /// Events a COM client receives from a network.
    /// </summary>
    [Guid("5C1B7F2E-8D0A-4F53-9E51-2A6B3C9D4E10")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDiscoveryEvents
    {
        void DiscoveryFinished(object sender, IDiscoveryEventArgs e);
        void NodeFound(object sender, INodeEventArgs e);
    }

    public interface IDiscoveryAsyncResult : IAsyncResult
    {
        DiscoveryResult Result { get; }
        Exception Error { get; }
        /// <summary>Ends a running discovery early; DiscoveryFinished is still raised.</summary>
        void Abort();
    }

    /// <summary>
    /// Result of one asynchronous discovery. The first of OnCompleted, OnError and Abort fixes the
    /// result, except that an error found after an abort is still kept.
    /// </summary>
    public class DiscoveryAsyncResult : IDiscoveryAsyncResult
    {
        private readonly AsyncCallback mCallback;
        private readonly object mAsyncState;
        private readonly bool mCompletedSynchronously;
        private readonly ManualResetEvent mWaitHandle = new ManualResetEvent(false);
        private DiscoveryResult mResult = DiscoveryResult.Running;
        private Exception mError;
        private bool mIsCompleted;

        public DiscoveryAsyncResult(AsyncCallback callback, object state)
            : this(callback, state, false)
        {
        }

        public DiscoveryAsyncResult(AsyncCallback callback, object state, bool completedSynchronously)
        {
            mCallback = callback;
            mAsyncState = state;
            mCompletedSynchronously = completedSynchronously;
        }

        public object AsyncState { get { return mAsyncState; } }
        public WaitHandle AsyncWaitHandle { get { return mWaitHandle; } }
        public bool CompletedSynchronously { get { return mCompletedSynchronously; } }
        public bool IsCompleted { get { return mIsCompleted; } }
        public DiscoveryResult Result { get { return mResult; } }
        public Exception Error { get { return mError; } }

        public void Abort()
        {
            lock (this)
            {
                if (mResult == DiscoveryResult.Running) mResult = DiscoveryResult.Aborted;
            }
            mWaitHandle.Set();
        }

        public void OnCompleted()
        {
            lock (this)
            {
                if (mResult == DiscoveryResult.Running) mResult = DiscoveryResult.Completed;
            }
            Complete();
        }

        public void OnError(Exception error)
        {
            lock (this)
            {
                mError = error;
                mResult = DiscoveryResult.Error;
            }
            Complete();
        }

        private void Complete()
        {
            bool first;
            lock (this)
            {
                first = !mIsCompleted;
                mIsCompleted = true;
            }
            mWaitHandle.Set();
            if (first && mCallback != null) mCallback(this);
        }
    }

    public interface INodeProperties
    {
    }

    public interface INetworkProperties
    {
    }

    public interface INode
    {
        string Name { get; }
        string Model { get; }
        string Version { get; }
        string PhysicalAddress { get; }
        ushort Port { get; }
        string Address { get; }
        int AddressInt32 { get; }
        string SubnetMask { get; }
        int SubnetMaskInt32 { get; }
        string LinkLocalAddress { get; }
        int LinkLocalAddressInt32 { get; }
        string SerialNumber { get; }
        INodeProperties NodeProperties { get; }
    }

    /// <summary>
    /// Common part of a found device: name, model, version, port and address.
    /// </summary>
    public abstract class NodeBase
    {
        private string mName;
        private string mModel;
        private string mVersion;
        private ushort mPort;
        private string mAddress;

        protected NodeBase(string name, string model, string version, ushort port, string address)
        {
            mName = name;
            mModel = model;
            mVersion = version;
            mPort = port;
            mAddress = address;
        }

        public virtual string Name { get { return mName; } }
        public virtual string Model { get { return mModel; } }
        public virtual string Version { get { return mVersion; } }
        public virtual ushort Port { get { return mPort; } }
        public virtual string PhysicalAddress { get { return string.Empty; } }
        public virtual string Address { get { return mAddress; } }
        public virtual int AddressInt32 { get { return ToInt32(Address); } }
        public abstract string SubnetMask { get; }
        public virtual int SubnetMaskInt32 { get { return ToInt32(SubnetMask); } }
        public abstract string LinkLocalAddress { get; }
        public virtual int LinkLocalAddressInt32 { get { return ToInt32(LinkLocalAddress); } }
        public virtual string SerialNumber { get { return string.Empty; } }

        protected static int ToInt32(string address)
        {
            IPAddress ip;
            return IPAddress.TryParse(address ?? string.Empty, out ip) ? (int)ip.Address : 0;
        }
    }

    /// <summary>
    /// A device reached over IP, as a FINS "network who" reply or a gateway's node list gives it.
    /// </summary>
    public class IPAddressNode : NodeBase, INode
    {
        private IPAddress mSubnetMask;
        private IPAddress mLinkLocalAddress;
        private string mPhysicalAddress;

        public IPAddressNode(IPAddress address, IPAddress subnetMask, IPAddress linkLocalAddress,
            string name, string version, string model, ushort port, string physicalAddress)
            : base(name, model, version, port, address.ToString())
        {
            mSubnetMask = subnetMask;
            mLinkLocalAddress = linkLocalAddress;
            mPhysicalAddress = physicalAddress;
        }

        public override string SubnetMask { get { return mSubnetMask.ToString(); } }
        public override string LinkLocalAddress { get { return mLinkLocalAddress.ToString(); } }
        public override string PhysicalAddress { get { return mPhysicalAddress; } }
        public INodeProperties NodeProperties { get { return null; } }
    }

    public interface INodeCollection : IEnumerable<INode>
    {
        int Count { get; }
        INode Item(int index);
    }

    public class NodeCollection : INodeCollection
    {
        private readonly List<INode> mNodes;

        public NodeCollection(List<INode> nodes)
        {
            mNodes = nodes ?? new List<INode>();
        }

        public int Count { get { return mNodes.Count; } }
        public INode Item(int index) { return mNodes[index]; }
        public IEnumerator<INode> GetEnumerator() { return mNodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return mNodes.GetEnumerator(); }
    }

    public interface INetworkCollection : IEnumerable<INetwork>
    {
        int Count { get; }
        INetwork Item(int index);
    }

    public class NetworkCollection : INetworkCollection
    {
        private readonly List<INetwork> mNetworks;

        public NetworkCollection(List<INetwork> networks)
        {
            mNetworks = networks ?? new List<INetwork>();
        }

        public int Count { get { return mNetworks.Count; } }
        public INetwork Item(int index) { return mNetworks[index]; }
        public IEnumerator<INetwork> GetEnumerator() { return mNetworks.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return mNetworks.GetEnumerator(); }
    }

    public interface INetwork
    {
        string Name { get; }
        string Id { get; }
        string Description { get; }
        string InterfaceAddress { get; }
        string InterfaceSubnet { get; }
        int InterfaceAddressInt32 { get; }
        int InterfaceSubnetInt32 { get; }
        bool Active { get; }
        NetworkStatus Status { get; }
        INetworkProperties NetworkProperties { get; }
        void Activate();
        void Inactivate();
        void Refresh();
        INodeCollection DiscoverNodes();
        INodeCollection DiscoverNodes(long timeout);
        INodeCollection DiscoverNodes(string query);
        INodeCollection DiscoverNodes(long timeout, string query);
        IDiscoveryAsyncResult StartDiscovery(object state, long timeout);
        IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query);
        event DiscoveryEventHandler DiscoveryFinished;
        event NodeEventHandler NodeFound;
    }

    public interface IEthernetNetwork : INetwork
    {
    }

    public interface IDirectEthernetNetwork : IEthernetNetwork
    {
    }

    public interface IUsbNetwork : INetwork
    {
    }

    public interface ISerialNetwork : INetwork
    {
    }
}
