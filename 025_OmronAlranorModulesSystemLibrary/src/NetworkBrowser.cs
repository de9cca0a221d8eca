using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Omron.Alranor.Modules.SystemLibrary.SysLibCommon.Properties;

namespace Omron.Alranor.Modules.SystemLibrary
{
    /// <summary>
    /// Hands a network type string to the browser of its kind. The kind is the text before the
    /// first '.' or '?'; the browser gets the rest ("Usb.All" gives "All" to the Usb browser,
    /// "Ethernet?destination=ip" gives "?destination=ip" to the Ethernet browser).
    /// </summary>
    public class NetworkBrowserBase : INetworkBrowser
    {
        /// <summary>
        /// The browsers of each place, by kind. A kind whose class is not in this assembly is left
        /// out, so a kind comes in as soon as its folder is built.
        /// </summary>
        private static readonly Dictionary<string, string[][]> cBrowserClasses = new Dictionary<string, string[][]>
        {
            { "local", new[] {
                new[] { "Usb", "UsbNetworkBrowser" },
                new[] { "Serial", "SerialNetworkBrowser" },
                new[] { "DirectEthernet", "DirectEthernetNetworkBrowser" },
                new[] { "Ethernet", "EthernetNetworkBrowser" },
                new[] { "Simulator", "SimulatorNetworkBrowser" } } },
            { "remote", new[] {
                new[] { "Gateway", "GatewayNetworkBrowser" } } },
            { @"remote\Gateway", new[] {
                new[] { "EIP", "EipGatewayNetworkBrowser" } } },
        };

        protected Dictionary<string, INetworkBrowser> mBrowsers = new Dictionary<string, INetworkBrowser>();

        /// <summary>
        /// Creates the browsers listed for a place ("local", "remote", @"remote\Gateway").
        /// </summary>
        protected Dictionary<string, INetworkBrowser> GetBrowsers(string path)
        {
            Dictionary<string, INetworkBrowser> browsers = new Dictionary<string, INetworkBrowser>();
            string[][] classes;
            if (!cBrowserClasses.TryGetValue(path, out classes)) return browsers;
            foreach (string[] entry in classes)
            {
                Type type = typeof(NetworkBrowserBase).Assembly.GetType(typeof(NetworkBrowserBase).Namespace + "." + entry[1]);
                if (type != null)
                {
                    browsers.Add(entry[0], (INetworkBrowser)Activator.CreateInstance(type));
                }
            }
            return browsers;
        }

        public NetworkCollection GetNetworks(string networkType)
        {
            return GetNetworks(networkType, false);
        }

        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            if (networkType == null) throw new ArgumentNullException("networkType");
            SysLibTrace.Trace(String.Format("NetworkBrowser.GetNetworks({0},{1})", networkType, all));
            int split = networkType.IndexOfAny(new char[] { '.', '?' });
            string kind = split < 0 ? networkType : networkType.Substring(0, split);
            string rest = split < 0 ? String.Empty
                : networkType.Substring(networkType[split] == '.' ? split + 1 : split);
            INetworkBrowser browser;
            if (!mBrowsers.TryGetValue(kind, out browser))
            {
                throw new ArgumentException(String.Format("{0}({1})", Resources.ErrNotSupport, networkType), "networkType");
            }
            return browser.GetNetworks(rest, all);
        }

        /// <summary>
        /// The types of every browser; a browser that cannot list its types (e.g. its settings file
        /// cannot be read) is traced and left out.
        /// </summary>
        public string[] GetNetworkTypes()
        {
            List<string> types = new List<string>();
            foreach (KeyValuePair<string, INetworkBrowser> browser in mBrowsers)
            {
                try
                {
                    types.AddRange(browser.Value.GetNetworkTypes());
                }
                catch (Exception e)
                {
                    SysLibTrace.TraceWarning(String.Format("{0}.GetNetworkTypes() : {1}", browser.Key, e.Message));
                }
            }
            return types.ToArray();
        }
    }

    /// <summary>
    /// The front object of the library. Without an address it lists this PC's networks (Usb,
    /// Serial, DirectEthernet, Ethernet, Simulator); with a controller's address it lists the
    /// networks behind that gateway (Gateway.EIP), read over HTTP on port 80.
    /// </summary>
    public class NetworkBrowser : NetworkBrowserBase
    {
        private const ushort cHttpPort = 80;

        public NetworkBrowser()
        {
            mBrowsers = GetBrowsers("local");
        }

        public NetworkBrowser(IPAddress address)
        {
            if (address == null) throw new ArgumentNullException("address");
            mBrowsers = GetBrowsers("remote");
            foreach (IGatewayNetworkBrowser browser in mBrowsers.Values.OfType<IGatewayNetworkBrowser>())
            {
                browser.IPAddress = address;
                browser.Port = cHttpPort;
            }
        }
    }

    public interface INetworkBrowser
    {
        NetworkCollection GetNetworks(string networkType);
        NetworkCollection GetNetworks(string networkType, bool all);
        string[] GetNetworkTypes();
    }

    public interface IGatewayNetworkBrowser
    {
        IPAddress IPAddress { get; set; }
        ushort Port { get; set; }
    }
}
