/*
 * Discovers devices on an IPv4 network by sending a FINS request over UDP, either broadcast to the
 * subnet computed from the local address and mask or sent to one address, and turning each reply
 * into a node. NetworkWho builds the request with NetworkWhoFinsCommand and sends it from a socket
 * bound to the local interface. ReceiveCallback receives the replies, parses each datagram with
 * Convert and matches it to its request by the MID. The blocking paths collect nodes into a list
 * until the timeout; the asynchronous paths run on a new thread and hand each node to a
 * NodeFoundInvoker, whose two threads deliver NodeFound events and then completion. UdpState
 * carries the socket, MID and outputs between these steps, and its lock orders the last receive
 * against the socket being closed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace Omron.Alranor.Modules.SystemLibrary
{
    // defines the events that this COM object can be source for
    [Guid("E6AF888F-9E72-440c-BF69-474B8ED1122C")]
    [ComSourceInterfaces(typeof(IDiscoveryEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    public class NetworkWho
    {
        #region Fields
        private const int cDefaultTimeout = 2000;	// default timeout
        private const int cFinsPort = 9600;			// well-known port number
        // Receiving IP Address
        private IPAddress mIPAddress;
        // Destination Subnet
        private IPAddress mSubnet;
        // Maintain Id (MID)
        private byte mMid;
        /// <summary>
        /// Backing delegates for the two events, read directly when raising them.
        /// AsyncDiscoverNodes copies their current values into a NodeFoundInvoker when a run
        /// starts, so handlers added later are not called for that run.
        /// </summary>
        private DiscoveryEventHandler discoverFinished;
        private NodeEventHandler nodeFound;
        #endregion

        #region Constructor
        /// <summary>
        /// Both addresses are required. The MID counter starts at zero, so the first discovery
        /// sends MID 1.
        /// </summary>
        public NetworkWho(IPAddress address, IPAddress subnet)
        {
            SysLibTrace.Trace(String.Format("NetworkWho({0},{1})",address,subnet));
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (subnet == null)
            {
                throw new ArgumentNullException("subnet");
            }

            mSubnet = subnet;
            mIPAddress = address;
            mMid = 0x00;
        }
        #endregion

        #region events
        public event DiscoveryEventHandler DiscoveryFinished
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value it was built from. Otherwise CompareExchange returns the newer value and the
            // loop rebuilds from it, so concurrent subscribers are not lost.
            add
            {
                DiscoveryEventHandler prev;
                DiscoveryEventHandler current = this.discoverFinished;
                do
                {
                    prev = current;
                    DiscoveryEventHandler newcurrent = prev + value;
                    current = Interlocked.CompareExchange<DiscoveryEventHandler>(ref this.discoverFinished, newcurrent, prev);
                } while (current != prev);
            }
            // Same retry loop as add, removing the handler from whichever value is current.
            remove
            {
                DiscoveryEventHandler prev;
                DiscoveryEventHandler current = this.discoverFinished;
                do
                {
                    prev = current;
                    DiscoveryEventHandler newcurrent = prev - value;
                    current = Interlocked.CompareExchange<DiscoveryEventHandler>(ref this.discoverFinished, newcurrent, prev);
                } while (current != prev);
            }
        }

        public event NodeEventHandler NodeFound
        {
            // NodeFound uses the same compare-and-swap loops as DiscoveryFinished.
            add
            {
                NodeEventHandler prev;
                NodeEventHandler current = this.nodeFound;
                do
                {
                    prev = current;
                    NodeEventHandler newcurrent = prev + value;
                    current = Interlocked.CompareExchange<NodeEventHandler>(ref this.nodeFound, newcurrent, prev);
                } while (current != prev);
            }
            remove
            {
                NodeEventHandler prev;
                NodeEventHandler current = this.nodeFound;
                do
                {
                    prev = current;
                    NodeEventHandler newcurrent = prev - value;
                    current = Interlocked.CompareExchange<NodeEventHandler>(ref this.nodeFound, newcurrent, prev);
                } while (current != prev);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Default timeout in milliseconds, 2000, used by the overloads that take no timeout.
        /// </summary>
        public static int DefaultTimeout
        {
            get { return cDefaultTimeout; }
        }

        public IPAddress IPAddress
        {
            get
            {
                return mIPAddress;
            }
            // Changes apply to later discoveries; each run reads the address and mask only when it
            // starts.
            set
            {
                if (value == null) throw new ArgumentNullException();
                mIPAddress = value;
            }
        }

        public IPAddress SubnetMask
        {
            get
            {
                return mSubnet;
            }
            set
            {
                if (value == null) throw new ArgumentNullException();
                mSubnet = value;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Advances the shared MID under a lock on this instance, so discoveries started from
        /// several threads each take the next value. The value goes into the request's SID byte,
        /// and Convert rejects replies whose echoed byte differs.
        /// </summary>
        private byte GetMID()
        {
            SysLibTrace.Trace("NetworkWho.GetMID()");
            lock (this)
            {
                if (mMid <= 0xFF)
                {
                    mMid++;
                }
                else
                {
                    mMid = 0x00;
                }
                return mMid;
            }
        }
        #region DiscoverNodes
        /// <summary>
        /// Blocking broadcast discovery with the default 2000 ms timeout and FINS port 9600.
        /// </summary>
        public virtual INodeCollection DiscoverNodes()
        {
            SysLibTrace.Trace("NetworkWho.DiscoverNodes()");
            return DiscoverNodes(cDefaultTimeout);
        }

        public virtual INodeCollection DiscoverNodes(long timeout)
        {
            return DiscoverNodes(timeout, cFinsPort);
        }

        /// <summary>
        /// Blocks for the whole timeout even if replies arrive earlier, and returns the nodes
        /// parsed in that time. A negative timeout throws. Example: a timeout of 5,000,000,000 is
        /// clamped to int.MaxValue for Thread.Sleep.
        /// </summary>
        public virtual INodeCollection DiscoverNodes(long timeout, int port)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.DiscoverNodes({0})", timeout));
            if (timeout < 0) throw new ArgumentOutOfRangeException("timeout");

            checked
            {
                int t = (timeout > int.MaxValue) ? int.MaxValue : (int)timeout;
                Stopwatch sw = new Stopwatch();
                byte mid = GetMID();
                IPAddress broadcast = ToBroadcastAddress(this.mIPAddress, this.mSubnet);
                UdpClient client = SendNetworkWho(mid, broadcast, true, port);
                // Only the node list is set. With no handler and no async result, ReceiveCallback
                // adds each node to the list and posts no events.
                UdpState state = new UdpState(client, mid, null, null,
                    new List<INode>());

                sw.Start();
                SysLibTrace.Trace("Receiver.BeginReceive - start");
                // ReceiveCallback re-arms itself after each datagram, so this one BeginReceive
                // keeps collecting replies until the state is stopped.
                client.BeginReceive(ReceiveCallback, state);


                Thread.Sleep(t);

                SysLibTrace.Trace("Receiver.BeginReceive - timeout");
                // IsStopped is set under the same lock that ReceiveCallback holds around
                // EndReceive. A callback that completes because of Close, or later, therefore sees
                // the flag and neither ends the receive nor starts a new one.
                lock (state)
                {
                    state.IsStopped = true;
                    client.Close();
                }
                return new NodeCollection(state.Nodes);
            }
        }

        /// <summary>
        /// Formats a node's fields for trace output; a null node prints as NULL.
        /// </summary>
        private string DumpNode(INode node)
        {
            if (node == null)
            {
                return "NULL";
            }

            return String.Format(
                "Name:{0}, Model:{1}, Ver:{2}, MAC:{3}, Port:{4}, Address:{5}, Link-Local:{6}, Subnet:{7}",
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
        /// Unicast discovery of one address on FINS port 9600.
        /// </summary>
        public INode DiscoverSingleNode(
            long timeout,
            IPAddress address)
        {
            return DiscoverSingleNode(
                timeout,
                address,
                cFinsPort);
        }

        /// <summary>
        /// Sends the request, without broadcast addressing, to a single address. It waits up to
        /// timeout milliseconds for the first reply that parses with the matching MID and returns
        /// null if none does.
        /// </summary>
        public INode DiscoverSingleNode(
            long timeout,
            IPAddress address,
            int port)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (timeout < 0)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }
            SysLibTrace.Trace(String.Format("NetworkWho.DiscoverSingleNode({0},{1})", timeout, address));
            long remain = 0;
            INode node = null;
            Stopwatch sw = new Stopwatch();
            byte mid = GetMID();
            UdpClient client = SendNetworkWho(mid, address, false, port);
            // No callback is given; the loop below waits on this result's wait handle instead.
            IAsyncResult async = client.BeginReceive(null, null);

            sw.Start();
            // The remaining time is recomputed from the stopwatch on each pass, so discarded
            // replies do not extend the total wait. Example: with a timeout of 1000 and a bad
            // reply at 300 ms, the next wait gets 700 ms.
            while ((remain = timeout - sw.ElapsedMilliseconds) > 0)
            {
                if (async.AsyncWaitHandle.WaitOne((int)remain))
                {
                    IPEndPoint endpoint = null;
                    byte[] receive = client.EndReceive(async, ref endpoint);
                    try
                    {
                        // Convert throws for a reply with another MID, another command code, a
                        // nonzero response code or too few bytes.
                        node = NetworkWhoFinsCommand.Convert(receive, mid);
                        SysLibTrace.TraceInformation(String.Format("Found node {0}", DumpNode(node)));
                        break;
                    }
                    catch (Exception e)
                    {
                        SysLibTrace.TraceWarning(e.Message + " : " + BitConverter.ToString(receive));
                        // Re-arms the receive so that later replies within the remaining time are
                        // still considered.
                        async = client.BeginReceive(null, null);
                    }
                }
            }
            client.Close();
            return node;

        }
        #endregion
        #region BeginDiscoverNodes
        // Send Network who
        private UdpClient SendNetworkWho(byte mid, IPAddress address, bool broadcast, int port)
        {
            // An unset interface address is refused because the request's source byte comes from
            // it. The socket binds to that address on an ephemeral port, so the request leaves
            // that interface and replies return to this socket, which the caller then receives on.
            if (mIPAddress.Address == 0) throw new InvalidOperationException("Interface IP Address is 0.0.0.0");
            UdpClient udpclient = new UdpClient(new IPEndPoint(mIPAddress, 0));
            // A 64 KB receive buffer lets many replies to a broadcast wait in the socket while the
            // callback is busy.
            udpclient.Client.ReceiveBufferSize = 65536;
            // Linux refuses a subnet-directed broadcast from a socket not allowed to broadcast.
            udpclient.EnableBroadcast = true;

            NetworkWhoFinsCommand netwho = new NetworkWhoFinsCommand(mIPAddress);
            // The 12-byte FINS command. The broadcast flag changes only its DA1 byte, not where
            // the datagram is sent.
            byte[] sendBytes = netwho.Build(broadcast, mid);
            IPEndPoint endpoint = new IPEndPoint(address, port);
            SysLibTrace.TraceInformation(String.Format("Send data to {0}:{1} -- {2}", endpoint.Address, endpoint.Port, BitConverter.ToString(sendBytes)));
            udpclient.Send(sendBytes, sendBytes.Length, endpoint);
            return udpclient;
        }

        /// <summary>
        /// Broadcast variant: computes the subnet broadcast address from the current local address
        /// and mask, then runs the common discovery.
        /// </summary>
        private void AsyncDiscoverNodes(long timeout, int port, DiscoveryAsyncResult async)
        {
            IPAddress brodcastAddress = ToBroadcastAddress(this.mIPAddress, this.mSubnet);
            AsyncDiscoverNodes(timeout, port, async, brodcastAddress);
        }

        /// <summary>
        /// Runs on the thread started by StartDiscovery. It sends the request, starts the
        /// NodeFoundInvoker, and receives until the timeout or until the async result's wait handle
        /// is signalled. It then posts the null stop marker and closes the socket.
        /// </summary>
        private void AsyncDiscoverNodes(long timeout, int port, DiscoveryAsyncResult async, IPAddress address)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.AsyncDiscoverNodes({0},{1})", timeout, async));

            checked
            {
                int t = (timeout > int.MaxValue) ? int.MaxValue : (int)timeout;
                Stopwatch sw = new Stopwatch();
                byte mid = GetMID();
                UdpClient client = null;
                try
                {
                    client = SendNetworkWho(mid, address, true, port);
                }
                catch (Exception e)
                {
                    // If sending fails, no invoker exists yet. The error is recorded on the async
                    // result and DiscoveryFinished is raised here, with this object as sender.
                    SysLibTrace.TraceError(e.Message);
                    async.OnError(e);
                    if (discoverFinished != null)
                    {
                        discoverFinished(this, new DiscoveryEventArgs(async));
                    }
                    return;
                }
                UdpState state;
                // No node list: in this path nodes reach callers only through the invoker, and
                // only if a NodeFound handler was attached when the run began.
                state = new UdpState(client, mid, nodeFound, async, null);
                state.Invoker = new NodeFoundInvoker(nodeFound, discoverFinished, async);
                // Started before the first receive, so nodes posted by ReceiveCallback have
                // threads to drain them.
                state.Invoker.Start();
                sw.Start();
                SysLibTrace.Trace("Receiver.BeginReceive - start");
                client.BeginReceive(ReceiveCallback, state);
                // Returns on timeout, or as soon as the async result's wait handle is signalled,
                // whichever comes first.
                WaitHandle.WaitAny(
                    new WaitHandle[] { async.AsyncWaitHandle },
                       t);

                SysLibTrace.Trace("Receiver.BeginReceive - timeout/abort");

                lock (state)
                {
                    // The null node is the stop marker. DoBuffering forwards it and exits, then
                    // DoEventWork completes the async result and raises DiscoveryFinished. Nodes
                    // posted after the marker are not delivered.
                    state.Invoker.PostEvent(null);
                    state.IsStopped = true;
                    try
                    {
                        // Close errors are only logged, because the run has already been wound up.
                        client.Close();
                    }
                    catch (Exception e)
                    {
                        SysLibTrace.TraceWarning("Error UdpClient.Close() " + e.Message);
                    }
                }

                SysLibTrace.Trace("NetworkWho.AsyncDiscoverNodes() - End");
            }
        }

        /// <summary>
        /// Shared by the blocking and asynchronous broadcast paths. Socket work happens under the
        /// state lock so it cannot overlap the closing thread. Parsing and delivery run after the
        /// lock is released, so a slow parse or post does not hold up stopping.
        /// </summary>
        private void ReceiveCallback(IAsyncResult asyncRes)
        {
            SysLibTrace.Trace("NetworkWho.ReceiveCallback()");
            UdpState state = (UdpState)asyncRes.AsyncState;
            byte[] receive = null;
            lock (state)
            {
                // After a stop the socket is closed or closing, so EndReceive is skipped and
                // receive stays null.
                if (!state.IsStopped)
                {
                    IPEndPoint endpoint = null;
                    try
                    {
                        SysLibTrace.Trace("Client.EndReceive");
                        receive = state.Client.EndReceive(asyncRes, ref endpoint);
                        // one-shot and more
                        state.Client.BeginReceive(ReceiveCallback, state);
                    }
                    catch (Exception e)
                    {
                        // When EndReceive throws, the re-arm after it is skipped too, so this run
                        // receives no further datagrams.
                        SysLibTrace.TraceWarning("Error UdpClient.EndReceive() : " + e.Message);
                    }
                }
            }

            if (receive != null)
            {
                try
                {
                    // Replies to another request, error replies and short datagrams throw here;
                    // they are logged with their bytes and dropped.
                    INode node = NetworkWhoFinsCommand.Convert(receive, state.Id);
                    if (state.Nodes != null)
                    {
                        SysLibTrace.Trace("Find a Node : " + DumpNode(node));
                        // The next reply's callback may already run: the list is not thread-safe.
                        lock (state.Nodes) state.Nodes.Add(node);
                    }
                    // Only the asynchronous path sets both of these, and it sets Invoker before
                    // any receive starts.
                    if (state.NodeFound != null && state.DiscoveryAsyncResult != null)
                    {
                        SysLibTrace.Trace("Event: NodeFound");
                        state.Invoker.PostEvent(node);
                    }
                }
                catch (Exception e)
                {
                    SysLibTrace.TraceWarning(e.Message + " : " + BitConverter.ToString(receive));
                }
            }
            SysLibTrace.Trace("NetworkWho.ReceiveCallback() - End");
        }

        #endregion

        #region Utility
        // Convert to bloadcast address
        private IPAddress ToBroadcastAddress(IPAddress ipaddrss, IPAddress subnet)
        {
            byte[] addrBytes = ipaddrss.GetAddressBytes();
            byte[] subnetBytes = subnet.GetAddressBytes();

            byte[] broadcast = new byte[4];
            for (int i = 0; i < addrBytes.Length; i++)
            {
                broadcast[i] = (byte)(addrBytes[i] | ~subnetBytes[i]);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}.{1}.{2}.{3}", broadcast[0], broadcast[1], broadcast[2],
                broadcast[3]);
            return IPAddress.Parse(sb.ToString());
        }
        #endregion
        #endregion

        #region INetworkWho メンバ

        /// <summary>
        /// Asynchronous broadcast with the default timeout and port; returns at once with an
        /// IDiscoveryAsyncResult.
        /// </summary>
        public virtual IDiscoveryAsyncResult StartDiscovery(object state)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.StartDiscovery({0})", state));
            return StartDiscovery(state, cDefaultTimeout, cFinsPort);
        }

        public virtual IDiscoveryAsyncResult StartDiscovery(object state, long timeout)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.StartDiscovery({0},{1})", state, timeout));
            return StartDiscovery(state, timeout, cFinsPort);
        }

        /// <summary>
        /// Validates the timeout, then hands the timeout, port and async result to DoWork on a new
        /// thread. The three-element array selects the subnet broadcast.
        /// </summary>
        public virtual IDiscoveryAsyncResult StartDiscovery(object state, long timeout, int port)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.StartDiscovery({0},{1},{2})",
                 state, timeout, port));
            if (timeout < 0) throw new ArgumentOutOfRangeException("timeout");

            DiscoveryAsyncResult async = new DiscoveryAsyncResult(null, state);
            object[] args = new object[] { timeout, port, async };

            Thread thread = new Thread(DoWork);
            thread.Start(args);
            return async;
        }

        /// <summary>
        /// 指定したアドレスに対してのみディスカバリーを行う
        /// </summary>
        /// <param name="state">任意のステータス情報</param>
        /// <param name="timeout">タイムアウト(ms)</param>
        /// <param name="address">対象のアドレス。</param>
        /// <returns>非同期オブジェクト</returns>
        public virtual IDiscoveryAsyncResult StartDiscovery(object state, long timeout, IPAddress address)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.StartDiscovery({0},{1},{2})",
                 state, timeout, address));
            return StartDiscovery(state, timeout, address, cFinsPort);
        }

        /// <summary>
        /// 指定したアドレスに対してのみディスカバリーを行う
        /// </summary>
        /// <param name="state">任意のステータス情報</param>
        /// <param name="timeout">タイムアウト(ms)</param>
        /// <param name="address">対象のアドレス</param>
        /// <param name="port">リモートの待ち受けポート</param>
        /// <returns>非同期オブジェクト</returns>
        public virtual IDiscoveryAsyncResult StartDiscovery(object state, long timeout, IPAddress address, int port)
        {
            SysLibTrace.Trace(String.Format("NetworkWho.StartDiscovery({0},{1},{2},{3})",
                 state, timeout, address, port));
            if (timeout < 0) throw new ArgumentOutOfRangeException("timeout");

            DiscoveryAsyncResult async = new DiscoveryAsyncResult(null, state);
            // A four-element array makes DoWork target this address instead of the subnet
            // broadcast; the request is still built with its broadcast DA1 byte.
            object[] args = new object[] { timeout, port, async, address };

            Thread thread = new Thread(DoWork);
            thread.Start(args);
            return (IDiscoveryAsyncResult)async;
        }

        /// <summary>
        /// Unpacks the argument array built by StartDiscovery. Its length, 3 or 4, chooses between
        /// the subnet broadcast and the given address; any other length is only traced.
        /// </summary>
        private void DoWork(object obj)
        {
            object[] objs = (object[])obj;
            if (objs.Length == 3)
            {
                this.AsyncDiscoverNodes((long)objs[0], (int)objs[1], (DiscoveryAsyncResult)objs[2]);
            }
            else if (objs.Length == 4)
            {
                this.AsyncDiscoverNodes((long)objs[0],
                                        (int)objs[1],
                                        (DiscoveryAsyncResult)objs[2],
                                        (IPAddress)objs[3]);
            }
            else
            {
                SysLibTrace.TraceError("NetworkWho.Doworks() - Invalid Parameters");
            }
        }
        #endregion

    }

    #region Utility classes
    /// <summary>
    /// 検索用の情報を管理するクラス
    /// </summary>
    public class UdpState
    {
        #region Fields
        /// <summary>
        /// ネイバ通信用UdpClient
        /// </summary>
        private UdpClient mClient;
        /// <summary>
        /// MID
        /// </summary>
        private byte mId;
        /// <summary>
        /// Node発見を通知する為のハンドラ
        /// </summary>
        private NodeEventHandler mNodeFound;
        /// <summary>
        /// 同期情報
        /// </summary>
        private DiscoveryAsyncResult mAsyncState;
        /// <summary>
        /// ディスカバリー中はfalse、停止した場合はtrue
        /// </summary>
        private bool mIsStopped;
        /// <summary>
        /// Nodeリスト
        /// </summary>
        private List<INode> mNodes;
        /// <summary>
        /// Set by AsyncDiscoverNodes after construction; stays null in the blocking path, which
        /// posts no events.
        /// </summary>
        private NodeFoundInvoker mInvoker;
        #endregion

        #region Constructor
        /// <summary>
        /// Carries one receive loop's socket, MID and outputs. The blocking path passes a node list
        /// and no handler or async result; the asynchronous path passes the reverse. The instance
        /// also serves as the lock that guards IsStopped.
        /// </summary>
        public UdpState(UdpClient client, byte id,
            NodeEventHandler handler,
            DiscoveryAsyncResult discoveryAsyncState,
            List<INode> nodes)
        {
            this.mClient = client;
            this.mId = id;
            this.mNodeFound = handler;
            this.mAsyncState = discoveryAsyncState;
            this.mIsStopped = false;
            this.mNodes = nodes;
            this.mInvoker = null;
        }
        #endregion
        #region Properties
        public NodeFoundInvoker Invoker
        {
            get { return mInvoker; }
            set { mInvoker = value; }
        }
        public DiscoveryAsyncResult DiscoveryAsyncResult
        {
            get
            {
                return mAsyncState;
            }

        }
        public List<INode> Nodes
        {
            get { return mNodes; }
        }
        public bool IsStopped
        {
            get { return mIsStopped; }
            set { mIsStopped = value; }
        }
        public NodeEventHandler NodeFound
        {
            get { return mNodeFound; }
        }
        public UdpClient Client
        {
            get { return mClient; }
        }
        public byte Id
        {
            get { return mId; }
        }
        #endregion
    }
    /// <summary>
    /// Node発見通知クラス
    /// </summary>
    public class NodeFoundInvoker
    {
        #region Constructor
        /// <summary>
        /// Two stages keep receiving apart from user code. PostEvent fills the buffer queue,
        /// DoBuffering moves nodes to the event queue at highest priority, and DoEventWork calls
        /// the NodeFound handler at lowest priority, so the receive callback never waits on a
        /// handler. Each ManualResetEvent is set while its queue has items, and mIsStoppedSignal
        /// wakes both threads on Stop.
        /// </summary>
        public NodeFoundInvoker(NodeEventHandler handler1, DiscoveryEventHandler handler2, DiscoveryAsyncResult async)
        {
            mNodeFoundHandler = handler1;
            mDiscoveryFinishedHandler = handler2;
            mAsync = async;
            mEventLockObj = new object();
            mBufferLockObj = new object();

            // 256 is only the starting capacity; the queues grow as needed.
            mEventQueue = new Queue<INode>(256);
            mBufferQueue = new Queue<INode>(256);
            mHasBufferSignal = new ManualResetEvent(false);
            mHasEventSignal = new ManualResetEvent(false);
            mIsStoppedSignal = new ManualResetEvent(false);
            // Pairing each queue signal with the stop signal lets either a new item or Stop end a
            // wait.
            mSignals = new WaitHandle[] { mHasEventSignal, mIsStoppedSignal };

            mBufferSignals = new WaitHandle[] { mHasBufferSignal, mIsStoppedSignal };
        }
        #endregion
        #region Fields
        private Thread mThread;
        private Thread mBufferThread;
        private Queue<INode> mEventQueue;   // Node Event Queue
        private Queue<INode> mBufferQueue;
        private WaitHandle[] mSignals;  // WaitHandles for Event WaitThread
        private WaitHandle[] mBufferSignals;    // WaitHandles for Buffer WaitThread
        private bool mIsStopRequested;  // Stop flag
        private ManualResetEvent mHasEventSignal;
        private ManualResetEvent mHasBufferSignal;
        private ManualResetEvent mIsStoppedSignal;
        private object mEventLockObj;    // Lock Object for Event Queue
        private object mBufferLockObj;
        private NodeEventHandler mNodeFoundHandler;
        private DiscoveryEventHandler mDiscoveryFinishedHandler;
        private DiscoveryAsyncResult mAsync;
        #endregion

        #region Mehthod

        /// <summary>
        /// Loop of the buffer thread. It takes one node at a time under the buffer lock and resets
        /// the buffer signal once the queue is empty, so the next wait blocks. A null node,
        /// including one left null by an empty dequeue, is forwarded and ends this thread, which in
        /// turn ends DoEventWork.
        /// </summary>
        private void DoBuffering()
        {
            SysLibTrace.Trace("NodeFoundInvoker.DoBuffering() Start");
            while (true)
            {
                if (!WaitForBuffer()) break;
                INode node = null;
                // buffer queue から node を取り出す
                lock (mBufferLockObj)
                {
                    try
                    {
                        node = mBufferQueue.Dequeue();

                    }
                    catch
                    {
                        SysLibTrace.Trace("NodeFoundInvoker.DoBuffering() Queue is empty");
                    }
                    if (mBufferQueue.Count == 0)
                    {
                        // Reset under the same lock PostEvent uses to set it, so a node enqueued
                        // concurrently cannot be left without a signal.
                        mHasBufferSignal.Reset();
                    }
                }
                // event queue へ node を渡す
                lock (mEventLockObj)
                {
                    mEventQueue.Enqueue(node);
                    mHasEventSignal.Set();
                }
                // node が null だった場合 - 停止のサイン
                if (node == null) break;

            }
            SysLibTrace.Trace("NodeFoundInvoker.DoBuffering() End");
        }

        /// <summary>
        /// Loop of the event thread; it ends on the null marker or on Stop. Either way the async
        /// result is completed unless it already reports Error, and DiscoveryFinished is then
        /// raised with a null sender.
        /// </summary>
        private void DoEventWork()
        {
            SysLibTrace.Trace("NodeFoundInvoker.DoEventWork() Start");
            while (true)
            {
                // WaitAny
                if (!WaitForEvent()) break;
                INode node = null;

                lock (mEventLockObj)
                {
                    try
                    {
                        node = mEventQueue.Dequeue();
                    }
                    catch
                    {
                        SysLibTrace.Trace("NodeFoundInvoker.DoEventWork() Queue is empty");
                    }
                    if (mEventQueue.Count == 0)
                    {
                        mHasEventSignal.Reset();
                    }
                }
                // node event queueからNodeが渡されていない - 停止のサイン
                // null なら break
                if (node == null) break;

                if (mNodeFoundHandler != null)
                {
                    try
                    {
                        // Handler exceptions are logged and swallowed so later nodes are still
                        // delivered. The sender is this invoker, and the args carry the caller's
                        // state object.
                        mNodeFoundHandler(this, new NodeEventArgs(node, mAsync.AsyncState));
                        SysLibTrace.Trace("Event: NodeFound");
                    }
                    catch (Exception e)
                    {
                        SysLibTrace.TraceWarning(
                            "NodeFoundInvoker.DoEventWork() NodeFound Handler Error" + e.Message);
                    }
                }
            }

            if (mAsync.Result != DiscoveryResult.Error)
            {
                SysLibTrace.Trace("Async.OnCompleted()");
                mAsync.OnCompleted();
            }
            if (mDiscoveryFinishedHandler != null)
            {
                try
                {
                    SysLibTrace.Trace("Event: DiscoveryFinished");
                    mDiscoveryFinishedHandler(null, new DiscoveryEventArgs(mAsync));
                }
                catch (Exception e)
                {
                    SysLibTrace.TraceWarning(
                        "NodeFoundInvoker.DoEventWork() DiscoveryFinished Handler Error" + e.Message);
                }
            }
            SysLibTrace.Trace("NodeFoundInvoker.DoEventWork() End");


        }
        /// <summary>
        /// Blocks until the event queue has items or Stop is called. After Stop it returns false
        /// even if nodes remain queued.
        /// </summary>
        private bool WaitForEvent()
        {

            WaitHandle.WaitAny(mSignals);
            return !mIsStopRequested;
        }

        private bool WaitForBuffer()
        {

            WaitHandle.WaitAny(mBufferSignals);
            return !mIsStopRequested;
        }
        /// <summary>
        /// Called from receive callbacks and from AsyncDiscoverNodes; a null node is the stop
        /// marker. Throws once Stop has been called.
        /// </summary>
        public void PostEvent(INode node)
        {
            lock (mBufferLockObj)
            {
                if (mIsStopRequested) throw new InvalidOperationException("Queue is stopped");

                // buffer queueに入れる
                mBufferQueue.Enqueue(node);
                mHasBufferSignal.Set();
            }
        }

        /// <summary>
        /// May be called once; a second call throws. The buffer thread starts first.
        /// </summary>
        public void Start()
        {
            if (mThread != null || mBufferThread != null) throw new InvalidOperationException();
            mBufferThread = new Thread(this.DoBuffering);
            mBufferThread.Priority = ThreadPriority.Highest;
            mBufferThread.Start();

            mThread = new Thread(this.DoEventWork);
            mThread.Priority = ThreadPriority.Lowest;
            mThread.Start();
        }

        /// <summary>
        /// Sets the flag before the signal, so a thread woken by the signal reads the stop request.
        /// Queued nodes are discarded, but DoEventWork still completes the async result and raises
        /// DiscoveryFinished.
        /// </summary>
        public void Stop()
        {
            mIsStopRequested = true;
            mIsStoppedSignal.Set();
        }
        #endregion

    }
    /// <summary>
    /// NetworkWho FINS コマンド抽象化クラス
    /// </summary>
    public class NetworkWhoFinsCommand
    {
        #region Constants
        // MRC
        private const byte MRC = 0x27;
        // SRC
        private const byte SRC = 0x68;
        // FINS header (14byte)
        private const int cFinsHeaderLength = 14;
        // IP Address 4byte x 3
        private const int cIPAddressLength = 4;
        // Mac Address 6byte
        private const int cMacAddressLength = 6;
        // HTTP port 2byte
        private const int cHttpPortLength = 2;
        // version 20byte
        private const int cVersionLength = 20;
        // model 20byte
        private const int cModelLength = 20;
        // name 2byte(data field)
        private const int cNameDataLength = 2;
        // 62 - data field length without name
        private const int cMinimumDataLength = cIPAddressLength * 3
            + cMacAddressLength + cHttpPortLength + cVersionLength + cModelLength + cNameDataLength;
        #endregion

        #region Fields
        /// <summary>
        /// Local interface address; its last octet becomes the request's source node byte.
        /// </summary>
        private IPAddress mIPAddress;   // Local IP Adress
        #endregion

        #region Constructor
        public NetworkWhoFinsCommand(IPAddress ipaddress)
        {
            if (ipaddress == null)
            {
                throw new ArgumentNullException("ipaddress");
            }
            mIPAddress = ipaddress;
        }
        #endregion

        #region Static Methods
        // to INode
        public static INode Convert(byte[] response, byte mid)
        {
            // Parses one reply: a 14-byte header, then 62 fixed data bytes, then a variable-length
            // name. In the header, byte 9 must echo the MID, bytes 10 and 11 must be 0x27 and
            // 0x68, and byte 12 must be zero. Each failed check throws ArgumentException, which
            // callers treat as a reply to skip.
            if (response == null)
            {
                throw new ArgumentNullException();
            }
            if (response.Length < cFinsHeaderLength)
            {
                throw new ArgumentException("Response data is shorter than FINS Header size.");
            }
            if (response[9] != mid)
            {
                throw new ArgumentException("MID is not match");
            }
            if (response[10] != MRC || response[11] != SRC)
            {
                throw new ArgumentException("Response MRC/SRC is not 2768.");
            }
            if (response[12] != 0x00)
            {
                throw new ArgumentException("Response is error.");
            }

            // Example: the minimum is 14 + 62 = 76 bytes, which covers a reply with an empty name.
            if (response.Length < cFinsHeaderLength + cMinimumDataLength)
            {
                throw new ArgumentException("Response data length is not enough.");
            }

            int index = cFinsHeaderLength;
            IPAddress ipaddress = ToIPAddress(response, index, cIPAddressLength);
            index += cIPAddressLength;
            IPAddress subnet = ToIPAddress(response, index, cIPAddressLength);
            index += cIPAddressLength;
            IPAddress link_local = ToIPAddress(response, index, cIPAddressLength);
            index += cIPAddressLength;

            string macAddress = ToMAC(response, index);
            index += cMacAddressLength;
            ushort port = 0;
            // Two bytes, big-endian: 0x00 0x50 gives 80.
            port = (ushort)((response[index] << 8) + response[index + 1]);
            index += cHttpPortLength;
            char[] trim = new char[] { ' ' };
            // Version and model are fixed 20-byte ASCII fields with trailing spaces trimmed.
            string ver = Encoding.ASCII.GetString(response, index, cVersionLength);
            string version = ver.TrimEnd(trim);
            index += cVersionLength;
            string m = Encoding.ASCII.GetString(response, index, cModelLength);
            string model = m.TrimEnd(trim);
            index += cModelLength;
            // The name length is also big-endian. With 0x00 0x05 the reply needs 76 + 5 = 81 bytes
            // before the UTF-8 name is read.
            int namelength = (response[index] << 8) + response[index + 1];
            index += cNameDataLength;
            if (response.Length < cFinsHeaderLength + cMinimumDataLength + namelength)
            {
                throw new ArgumentException("Response data length is not enough.");
            }
            string name = Encoding.UTF8.GetString(response, index, namelength);
            INode node = new IPAddressNode(ipaddress, subnet, link_local, name, version, model, port, macAddress);
            return node;
        }

        /// <summary>
        /// Formats six bytes as upper-case hex in two groups, for example 00 11 22 AA BB CC as
        /// 001122_AABBCC.
        /// </summary>
        private static string ToMAC(byte[] bytes, int index)
        {
            return String.Format("{0:X2}{1:X2}{2:X2}_{3:X2}{4:X2}{5:X2}",
                bytes[index], bytes[index + 1], bytes[index + 2], bytes[index + 3],
                bytes[index + 4], bytes[index + 5]);
        }

        /// <summary>
        /// Reads exactly four bytes from index into a dotted IPv4 address.
        /// </summary>
        private static IPAddress ToIPAddress(byte[] bytes, int index, int count)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}.{1}.{2}.{3}", bytes[index], bytes[index + 1], bytes[index + 2],
                bytes[index + 3]);
            return IPAddress.Parse(sb.ToString());
        }
        #endregion

        #region Methods
        // Build Command Data
        public byte[] Build(Boolean broadcast, byte mid)
        {
            // Builds the 12-byte request: a 10-byte FINS header and the two command bytes, with no
            // data. The SID byte carries the MID so the reply can be matched; DA1 is 0xff for a
            // broadcast request and 0x00 otherwise.
            byte[] message = new byte[12];
            message[0] = 0x80;  // ICF
            message[1] = 0x00;  // RSV
            message[2] = 0x07;  // GCT
            message[3] = 0x00;  // DNA   localnet
            if (broadcast)
            {
                message[4] = 0xff;  // DA1
            }
            else
            {
                message[4] = 0x00;  // DA1   fixed 0
            }
            message[5] = 0xfe;  // DA2
            message[6] = 0x00;  // SNA
            message[7] = mIPAddress.GetAddressBytes()[3]; // SA1
            message[8] = 0x00;  // SA2
            message[9] = mid;           // SID
            message[10] = MRC;          // MRC
            message[11] = SRC;          // SRC

            return message;
        }
        #endregion
    }
    #endregion
}
