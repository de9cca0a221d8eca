using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// Represents an EIP gateway network.
    /// </summary>
	[Guid("4E58D51C-2803-4e52-99D8-79452655F2BA")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IDiscoveryEvents))]
	public class EipGatewayNetwork : GatewayNetworkBase, INetwork
    {
		/// <summary>
		/// Initializes an EipGatewayNetwork
		/// </summary>
		/// <param name="address">IP address</param>
		/// <param name="port">Port number</param>
		/// <param name="href">Network href</param>
		/// <param name="path">XPath to the Network node</param>
		public EipGatewayNetwork(IPAddress address, ushort port, string href, string path)
			: base(address, port, href, path)
		{
		}

		/// <summary>
		/// Discovers the EIP slaves.
		/// </summary>
		/// <returns>A collection that contains the EIP slaves.</returns>
   		public INodeCollection DiscoverNodes()
		{
			return DiscoverNodes(10000);
		}

		/// <summary>
		/// Refreshes the network properties.
		/// </summary>
		public override void Refresh()
		{
			UtifDocument doc = new UtifDocument(mIPAddress, mPort);
			string nodeList = doc.GetFile(mHref);
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(nodeList);
				// Only the first match of the XPath is used. If nothing matches, indexing fails
				// and the failure is rethrown as SysLibUtifException.
				mNetworkXmlNode = xmlDoc.SelectNodes(mXpath)[0];

                // LANName is preferred when it is present. Otherwise the network falls back to the
                // element's name attribute.
                XmlNode lanNameNode = mNetworkXmlNode.SelectSingleNode("LANName");
                if (lanNameNode == null)
                {
                    mName = mNetworkXmlNode.Attributes["name"].Value;
                }
                else
                {
                    char[] trimChars = { ' ', '\n', '\r', '\t' };
                    mName = lanNameNode.InnerText.Trim(trimChars);
                }

                mDescription = mNetworkXmlNode.SelectSingleNode("Description").InnerText;
                char[] trimChars2 = { ' ', '\n', '\r', '\t' };
                mDescription = mDescription.Trim(trimChars2);

                XmlNode propertyNode = mNetworkXmlNode.SelectSingleNode("Property");
                mInterfaceAddress = propertyNode.Attributes["ipAddress"].Value;
                mSubnetMask = propertyNode.Attributes["subnetMask"].Value;
                // If addressType is absent, mIsUsed keeps its existing value. Any value other than
                // "UNUSED" marks the network as used.
                if (propertyNode.Attributes["addressType"] != null)
                {
                    if (propertyNode.Attributes["addressType"].Value == "UNUSED")
                    {
                        mIsUsed = false;
                    }
                    else
                    {
                        mIsUsed = true;
                    }
                }

                XmlNode nodesNode = mNetworkXmlNode.SelectSingleNode("Nodes");
				// DiscoverNodes fetches from this href, so Refresh must have succeeded before
				// discovery can reach the node list.
				mNodesHref = nodesNode.Attributes["href"].Value;
			}
			catch (Exception ex)
			{
                // Every parse or lookup failure above is reported against the network href, which
                // tells the caller which gateway file was bad.
                throw new SysLibUtifException(mHref, ex);
			}
		}

		/// <summary>
		/// Discovers the EIP nodes.
		/// </summary>
		/// <param name="timeout">Maximum time for detecting a node.</param>
		/// <returns>A collection that contains the EIP nodes.</returns>
		public INodeCollection DiscoverNodes(long timeout)
		{
			// Zero and negative timeouts are rejected before any request is made.
			if (timeout <= 0)
			{
				throw new ArgumentOutOfRangeException("timeout");
			}

			// The timeout is a long, but the retry timeout that is passed on is an int, so
			// anything larger is capped at int.MaxValue rather than wrapping to a negative value.
			int retryTimeout = timeout > int.MaxValue ? int.MaxValue : (int)timeout;
			UtifDocument doc = new UtifDocument(mIPAddress, mPort);
			string nodeList = doc.GetFile(mNodesHref, retryTimeout);

			XmlDocument xmlDoc = new XmlDocument();
			XmlNodeList xmlNodeList;
			try
			{
				xmlDoc.LoadXml(nodeList);
				xmlNodeList = xmlDoc.SelectNodes("Body/Nodes/Node");
			}
			catch (Exception ex)
			{
				// The GetFile call sits outside this try, so its own exceptions reach the caller
				// unwrapped.
				throw new SysLibUtifException(mNodesHref, ex);
			}

			List<INode> nodes = new List<INode>();
			// One malformed node aborts the whole list, because Convert throws and nothing here
			// catches it.
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				INode node = Convert(xmlNode);
				nodes.Add(node);
			}

			return new NodeCollection(nodes);
		}

		private INode Convert(XmlNode xmlNode)
		{
			char[] trimChars = { ' ' };
			string name = string.Empty;
			// These defaults apply when the Property element or one of its children is missing.
			// They must stay parseable by IPAddress.Parse and ushort.Parse below.
			string address = "0.0.0.0";
			string modelName = string.Empty;
			string version = string.Empty;
			string macAddress = string.Empty;
			string productId = "0";
			string ipAddress = "0.0.0.0";
			string subnetMask = "0.0.0.0";

			try
			{
				address = xmlNode.Attributes["address"].Value;

				XmlNode propertyNode = xmlNode.SelectSingleNode("Property");
				if (propertyNode != null)
				{
					foreach (XmlNode childNode in propertyNode.ChildNodes)
					{
						switch (childNode.Name)
						{
							case "CpuInfo":
								modelName = childNode.Attributes["model"].Value;
								version = childNode.Attributes["version"].Value;
								name = childNode.Attributes["name"].Value;

								modelName = modelName.TrimEnd(trimChars);
								version = version.TrimEnd(trimChars);

								break;

							case "NetworkInfo":
								macAddress = childNode.Attributes["macAddress"].Value;
								// A colon-separated MAC has its colons removed and an underscore
								// placed after the sixth character. For example, 00:11:22:33:44:55
								// becomes 001122_334455. Input shorter than six characters throws
								// here.
								macAddress = macAddress.Replace(":", "");
								macAddress = macAddress.Insert(6, "_");

								subnetMask = childNode.Attributes["subnetMask"].Value;
								// The AutoIP address becomes the node's link-local address; the
								// address attribute of Node is the node address.
								ipAddress = childNode.Attributes["autoipAddress"].Value;
                                break;

                            case "ToolInfo":               // for PLC 
                                // The portNumber value is stored under productId and must fit in a
                                // ushort. Anything else makes the parse below throw.
                                productId = childNode.Attributes["portNumber"].Value;
								break;                           
						}
					}
				}

				IPAddressNode node = new IPAddressNode(
					System.Net.IPAddress.Parse(address),
					System.Net.IPAddress.Parse(subnetMask),
					System.Net.IPAddress.Parse(ipAddress),
					name,
					version,
					modelName,
					ushort.Parse(productId),
					macAddress);

				return node;
			}
			catch (Exception ex)
			{
				// The wrapper carries the element name, such as Node, not the node's address.
				throw new SysLibUtifException(xmlNode.Name, ex);
			}
		}

		private DiscoveryEventHandler mDiscoveryFinished;
		/// <summary>
		/// Occurs when the discovery has finished.
		/// </summary>
		public event DiscoveryEventHandler DiscoveryFinished
		{
			add
			{
                // Subscribers are added and removed with a compare-and-swap loop. This lets
                // handlers change from any thread without a lock, retrying until no concurrent
                // update has intervened.
                DiscoveryEventHandler originalHandler;
                DiscoveryEventHandler current = mDiscoveryFinished;
                do
                {
                    originalHandler = current;
                    DiscoveryEventHandler combinedHandler = (DiscoveryEventHandler)System.Delegate.Combine(originalHandler, value);
                    current = System.Threading.Interlocked.CompareExchange<DiscoveryEventHandler>(ref mDiscoveryFinished, combinedHandler, originalHandler);
                }
                while (current != originalHandler);
			}
			remove
			{
                DiscoveryEventHandler originalHandler;
                DiscoveryEventHandler current = mDiscoveryFinished;
                do
                {
                    originalHandler = current;
                    DiscoveryEventHandler combinedHandler = (DiscoveryEventHandler)System.Delegate.Remove(originalHandler, value);
                    current = System.Threading.Interlocked.CompareExchange<DiscoveryEventHandler>(ref mDiscoveryFinished, combinedHandler, originalHandler);
                }
                while (current != originalHandler);
			}
		}

		private NodeEventHandler mNodeFound;
		/// <summary>
		/// Occurs when a node has been found.
		/// </summary>
		public event NodeEventHandler NodeFound
		{
			add
			{
                NodeEventHandler originalHandler;
                NodeEventHandler current = mNodeFound;
                do
                {
                    originalHandler = current;
                    NodeEventHandler combinedHandler = (NodeEventHandler)System.Delegate.Combine(originalHandler, value);
                    current = System.Threading.Interlocked.CompareExchange<NodeEventHandler>(ref mNodeFound, combinedHandler, originalHandler);
                }
                while (current != originalHandler);
			}
			remove
			{
                NodeEventHandler originalHandler;
                NodeEventHandler current = mNodeFound;
                do
                {
                    originalHandler = current;
                    NodeEventHandler combinedHandler = (NodeEventHandler)System.Delegate.Remove(originalHandler, value);
                    current = System.Threading.Interlocked.CompareExchange<NodeEventHandler>(ref mNodeFound, combinedHandler, originalHandler);
                }
                while (current != originalHandler);
			}
		}

		/// <summary>
		/// Performs the asynchronous operations.
		/// </summary>
		/// <param name="timeout">Maximum time for detecting a node.</param>
		/// <param name="async">The asynchronous result.</param>
		protected override void AsyncDiscoverNodes(long timeout, DiscoveryAsyncResult async)
		{
			// The timeout is clamped the same way as in DiscoverNodes. No check for zero or
			// negative values is made on this path.
			if (timeout > int.MaxValue)
			{
				timeout = int.MaxValue;
			}
			int retryTimeout = (int)timeout;

			UtifDocument doc = new UtifDocument(mIPAddress, mPort);
			
			XmlNodeList xmlNodeList;
			string nodeList;
			XmlDocument xmlDoc;

			try
			{
				// GetFile is inside the try here, unlike in DiscoverNodes, so network failures are
				// reported through the async result instead of being thrown.
				nodeList = doc.GetFile(mNodesHref, retryTimeout);
				xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(nodeList);
				xmlNodeList = xmlDoc.SelectNodes("Body/Nodes/Node");
			}
			catch (Exception ex)
			{
				SysLibTrace.TraceError(ex.Message);
				async.OnError(ex);
				DiscoveryEventHandler handler = mDiscoveryFinished;
				if (handler != null)
				{
					// DiscoveryFinished is raised on every exit path, on failure as well as on
					// success, so listeners can rely on exactly one notification per discovery.
					handler(this, new DiscoveryEventArgs(async));
				}
				return;
			}

			List<INode> nodes = new List<INode>();
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				INode node;
				try
				{
					node = Convert(xmlNode);

					nodes.Add(node);

					NodeEventHandler nodeFound = mNodeFound;
					if (nodeFound != null)
					{
						// NodeFound is raised once per node, after it is added, and carries the
						// caller's AsyncState. A handler that throws is treated like a conversion
						// error and ends the discovery.
						nodeFound(this, new NodeEventArgs(node, async.AsyncState));
					}
				}
				catch (Exception ex)
				{
					SysLibTrace.TraceError(ex.Message);
					// The first failing node stops the discovery. Nodes already reported through
					// NodeFound stay reported.
					async.OnError(ex);
					DiscoveryEventHandler handler = mDiscoveryFinished;
					if (handler != null)
					{
						handler(this, new DiscoveryEventArgs(async));
					}
					return;
				}
			}

			// completed
			async.OnCompleted();

			DiscoveryEventHandler discoveryFinished = mDiscoveryFinished;
			if (discoveryFinished != null)
			{
				discoveryFinished(this, new DiscoveryEventArgs(async));
			}
		}

		#region INetwork Members not Implemented
		
		/// <summary>
        /// Discovers the EIP nodes using the query. This method is not supported.
		/// </summary>
		/// <param name="query">The query string.</param>
		public new INodeCollection DiscoverNodes(string query)
		{
			throw new NotSupportedException();
		}

		/// <summary>
        /// Discovers the EIP nodes using the timeout and query. This method is not supported.
		/// </summary>
		/// <param name="timeout">Maximum time for detecting a node.</param>
		/// <param name="query">The query string.</param>
		public new INodeCollection DiscoverNodes(long timeout, string query)
		{
			throw new NotSupportedException();
		}

		/// <summary>
        /// Asynchronously discovers the EIP nodes. This method is not supported.
		/// </summary>
		/// <param name="state">State object.</param>
		/// <param name="timeout">Maximum time for detecting a node.</param>
		/// <param name="query">The query string.</param>
		/// <returns>An IDiscoveryAyncResult instance that represents result of this method.</returns>
		public new IDiscoveryAsyncResult StartDiscovery(object state, long timeout, string query)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Network Properties; unsupported.
		/// </summary>
		public INetworkProperties NetworkProperties
		{
			// Callers must be ready for null, since this network exposes no properties object.
			get { return null; }
		}

		#endregion

		#region INetwork members

		/// <summary>
		/// Activates the EIP Network. 
		/// </summary>
		void INetwork.Activate()
		{
			// The explicit INetwork members forward to the GatewayNetworkBase implementations, so
			// the interface and the base class give the same behaviour.
			base.Activate();
		}

		/// <summary>
		/// Inactivates the EIP Network. 
		/// </summary>
		void INetwork.Inactivate()
		{
			base.Inactivate();
		}

		/// <summary>
		/// Discovers the nodes asynchronously.
		/// </summary>
		/// <param name="state">State object.</param>
		/// <param name="timeout">Maximum time for detecting a node.</param>
		/// <returns>An IDiscoveryAyncResult instance that represents result of this method.</returns>
		IDiscoveryAsyncResult INetwork.StartDiscovery(object state, long timeout)
		{
			return base.StartDiscovery(state, timeout);
		}

		/// <summary>
		/// Gets name of the network.
		/// </summary>
		string INetwork.Name
		{
			get
			{
				return base.Name;
			}
		}
		/// <summary>
		/// Gets ID of the network.
		/// </summary>
		string INetwork.Id
		{
			get
			{
				return base.Id;
			}
		}
		/// <summary>
		/// Gets description of the Network
		/// </summary>
		string INetwork.Description
		{
			get
			{
				return base.Description;
			}
		}
		/// <summary>
		/// Gets interface address of the Network.
		/// </summary>
		string INetwork.InterfaceAddress
		{
			get
			{
				return base.InterfaceAddress;
			}
		}
		/// <summary>
		/// Gets the subnet of the Network.
		/// </summary>
		string INetwork.InterfaceSubnet
		{
			get
			{
				return base.InterfaceSubnet;
			}
		}
		/// <summary>
		/// Gets whether the network is active.
		/// </summary>
		bool INetwork.Active
		{
			get
			{
				return base.Active;
			}
		}
		/// <summary>
		/// Gets status of the network.
		/// </summary>
		NetworkStatus INetwork.Status
		{
			get
			{
				return base.Status;
			}
		}
		#endregion

	}
}
