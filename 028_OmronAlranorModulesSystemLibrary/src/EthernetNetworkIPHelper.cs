/*
 * Finds which local Ethernet IPv4 interfaces reach a requested destination and wraps each as an
 * EthernetNetwork. EthernetNetworkBrowser reads an optional destination= value from the query and
 * rejects link-local and loopback targets. It then asks the Windows IP Helper routing functions,
 * through EthernetNetworkIPHelper, for the source address toward that target and whether it is on
 * the local link. The private GetNetworks overload enumerates the machine's interfaces, keeps up
 * Ethernet interfaces with matching IPv4 addresses, can add placeholder entries, and returns the
 * list sorted by name.
 */
namespace Omron.Alranor.Modules.SystemLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
	using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Detail code of the SysLibException raised when interface enumeration throws (Win32Error) or
    /// returns nothing (NoNetworks).
    /// </summary>
    public enum EthernetNetworkError
    {
        NoNetworks = 1,
        Win32Error = 2
    }

    public class EthernetNetworkIPHelper
    {
        /// <summary>
        /// Older route lookup on raw 32-bit addresses, used by the browser when the OS major
        /// version is below 6.
        /// </summary>
        [DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern int GetBestRoute(uint dst, uint src, ref MIB_IPFORWARDROW row);

        [DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
        public static extern int GetBestRoute2(
              ref uint interfaceLuid
            , uint interfaceindex
            , uint srcAddress
            , ref SOCKADDR_IN dstAddress
            , uint sortOptions
            , out MIB_IPFORWARD_ROW2 bestRoute
            , out SOCKADDR_IN bestSrcAddress
            );

        [DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
        public static extern int GetBestInterfaceEx(
            ref SOCKADDR_IN pDestAddr
            , out uint pdwBestIfIndex                
            );

        /// <summary>
        /// A null dst or src is passed as 0. Only an IPv4 destination is accepted, and any nonzero
        /// API return becomes UnexpectedRouteException, so a returned row always comes from a
        /// successful lookup.
        /// </summary>
        public static MIB_IPFORWARDROW GetBestRoute(IPAddress dst, IPAddress src)
        {
            uint iDst = 0;
            uint iSrc = 0;
            if (dst != null)
            {
                if (dst.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new UnexpectedRouteException(RouteError.RouteInformationRetrievalFailed);
                }
                iDst = (uint)dst.Address;
            }

            if (src != null)
            {
                iSrc = (uint)src.Address;
            }

            MIB_IPFORWARDROW row = new MIB_IPFORWARDROW();
            int retVal = GetBestRoute(iDst, iSrc, ref row);

            // Operation succeeded ?
            if (retVal != 0)
            {
                throw new UnexpectedRouteException(RouteError.RouteInformationRetrievalFailed);
            }
            return row;
        }

        /// <summary>
        /// AF_INET is the Winsock IPv4 family; MIB_IPROUTE_TYPE_LOCAL is compared with
        /// MIB_IPFORWARDROW.Type to detect a directly reachable destination.
        /// </summary>
        public const int AF_INET = 2;
        public const int MIB_IPROUTE_TYPE_LOCAL = 3;

        /// <summary>
        /// Two steps: GetBestInterfaceEx picks the interface index toward dst, then GetBestRoute2
        /// returns the route and preferred source address for that index. src is set only on
        /// success; every failure throws.
        /// </summary>
        public static MIB_IPFORWARD_ROW2 GetBestRoute2(IPAddress dst, out IPAddress src)
        {
            // Destination address
            uint iDst = 0; 
            if (dst != null)
            {
                if (dst.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new UnexpectedRouteException(RouteError.RouteInformationRetrievalFailed);
                }
                iDst = (uint)dst.Address;
            }

            SOCKADDR_IN destAddress = new SOCKADDR_IN();
            destAddress.sin_addr = iDst;
            destAddress.sin_family = AF_INET;

            // Index of the best interface toward the destination
            uint bestInterfaceIndex = 0;
            int retVal = GetBestInterfaceEx(ref destAddress, out bestInterfaceIndex);
            // Operation succeeded ?
            if (retVal != 0)
            {
                throw new UnexpectedRouteException(RouteError.RouteInformationRetrievalFailed);
            }

            // router information
            MIB_IPFORWARD_ROW2 bestRoute = new MIB_IPFORWARD_ROW2();
            SOCKADDR_IN bestSrcAddress = new SOCKADDR_IN();

            // Interface LUID (64 bits)
            uint[] interfaceLuid = new uint[2];
            // The two zeroed uints form a 64-bit LUID buffer whose address is passed through the
            // first element; a source address of 0 leaves source selection to the API.
            retVal = GetBestRoute2(
                  ref interfaceLuid[0]
                , bestInterfaceIndex
                , 0
                , ref destAddress
                , 0
                , out bestRoute
                , out bestSrcAddress);
           
            if (retVal == 0)
            {
                // sin_addr is already in the network byte order the IPAddress(long) constructor
                // expects, so the address round-trips unchanged.
                src = new IPAddress(bestSrcAddress.sin_addr);
                return bestRoute;
            }
            else
            {
                throw new UnexpectedRouteException(RouteError.RouteInformationRetrievalFailed);
            }
        }
    }

    public class EthernetNetworkBrowser : INetworkBrowser
	{
		public NetworkCollection GetNetworks(string networkType)
		{
            return GetNetworks(networkType, false);
		}

        /// <summary>
        /// A null type throws. An empty string, or one without a ?...destination= part, keeps
        /// isLocal true and no source address, which lists every qualifying interface.
        /// </summary>
        public NetworkCollection GetNetworks(string networkType, bool all)
        {
            // query name check
            if (networkType == null)
            {
                throw new ArgumentNullException("networkType");
            }

            bool isLocal = true;
            IPAddress SrcAddress = null;
            if (networkType != string.Empty)
            {
                MatchCollection matchs = Regex.Matches(networkType, @"\?.*destination=(?<dest>[^\?\&]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (matchs.Count > 0)
                {
                    string TargetAddress = matchs[0].Groups["dest"].Value;
                    IPAddress IP = null;

                    // argument check
                    if (!IPAddress.TryParse(TargetAddress, out IP))
                    {
                        throw new ArgumentException(string.Format(
                              Omron.Alranor.Modules.SystemLibrary.Properties.Resources.ErrQueryArgument
                            , "destination", TargetAddress));
                    }

                    // Destination is Link local ?
                    if(IsLinkLocal(IP))
                    {
                        // Link-local and loopback destinations fail before any route lookup, each
                        // with its own RouteError.
                        throw new UnexpectedRouteException(RouteError.DestinationIsNotRoutable);
                    }

                    // Destination is Loopback interface ?
                    if(IsLoopback(IP))
                    {
                        throw new UnexpectedRouteException(RouteError.DestinationIsLoopback);
                    }
                    // Get the source IP address by api based OS version.
                    if(Environment.OSVersion.Version.Major >= 6)
                    {
                        // for windows vista or later. use new api.
                        SrcAddress = GetBestRoute2(IP, out isLocal);
                    }
                    else
                    {
                        // for windows XP. don't get the I/F address for linK-local address
                        SrcAddress = GetBestRoute(IP, out isLocal);
                    }
                }
            }

            // With a destination, isLocal and SrcAddress come from the route lookup; otherwise the
            // defaults true and null apply.
            return GetNetworks(isLocal, SrcAddress, all);
        }

        private bool IsLinkLocal(IPAddress address)
        {
            byte[] ipraw = address.GetAddressBytes();
            // are first 2 octet 169.254 ?
            return ipraw[0] == 169 && ipraw[1] == 254;
        }

        private bool IsLoopback(IPAddress address)
        {
            byte[] ipraw = address.GetAddressBytes();
            // first octet is loopback
            return ipraw[0] == 127;
        }

        /// <summary>
        /// For a local route the row's NextHop is the result. Otherwise that NextHop is a gateway,
        /// and a second lookup toward the gateway supplies the address later matched against
        /// interface addresses, with isLocal false.
        /// </summary>
        private IPAddress GetBestRoute(IPAddress dst, out bool isLocal)
        {
            MIB_IPFORWARDROW row = EthernetNetworkIPHelper.GetBestRoute(dst, null);
            IPAddress NextHop = dst;
            IPAddress ret = null;

            if (row.Type == EthernetNetworkIPHelper.MIB_IPROUTE_TYPE_LOCAL)
            {
                // Destination in on Local network.
                isLocal = true;
                ret = new IPAddress(row.NextHop);
            }
            else
            {
                isLocal = false;

                // Even though, On the target address is LOCAL network.
                // If Host has no Route information to reach target,
                // row.NextHop is used by Gateway if not other information exist.

                // So, it is necessary to decide local or not by using NextHop address instead of dstination

                NextHop = new IPAddress(row.NextHop);
                MIB_IPFORWARDROW rowHop = EthernetNetworkIPHelper.GetBestRoute(NextHop, null);

                ret = new IPAddress(rowHop.NextHop);
            }

            // For PC-Loppback == 127.0.0.1.
            // NextHop is Cx's IP address
            if( ret.Equals(IPAddress.Parse("127.0.0.1")))
            {
                return NextHop;
            }

            return ret;
        }

        private IPAddress GetBestRoute2(IPAddress dst, out bool isLocal)
        {
            IPAddress SrcAddress;
            MIB_IPFORWARD_ROW2 bestRoute = EthernetNetworkIPHelper.GetBestRoute2(
                  dst
                , out SrcAddress);

            isLocal = (bestRoute.NextHop.Ipv4.sin_addr == 0) ?  true:false;

            return SrcAddress;
        }

        /// <summary>
        /// A destination lookup always yields a source address, so all is forced false below. When
        /// isLocal is also false no interface passes the Ethernet test, and a routed destination
        /// yields an empty collection.
        /// </summary>
        private NetworkCollection GetNetworks(bool isLocal, IPAddress srcAddress, bool all)
        {
            List<INetwork> networkList = new List<INetwork>();

            // predicted destination has already determined, so exist only one best interface if not link local
            if (srcAddress != null)
            {
                all = false;
            }

            NetworkInterface[] netcards = null;

            try
            {
                netcards = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (Exception e)
            {
                SysLibTrace.TraceError("NetworkInterface.GetAllNetworkInterfaces() Exception : " + e.Message);
                // Reported as DiscoveryInitializeFault with detail code 2, carrying only the
                // message, not the inner exception.
                throw new SysLibException(
                      MainErrorCode.NetworkBrowser
                    , SubErrorCode.DiscoveryInitializeFault
                    , (int)EthernetNetworkError.Win32Error
                    , e.Message);
            }

            if (netcards.Length == 0)
            {
                SysLibTrace.TraceError("NetworkInterface.GetAllNetworkInterfaces() returns 0 item collection : ");
                throw new SysLibException(
                      MainErrorCode.NetworkBrowser
                    , SubErrorCode.DiscoveryInitializeFault
                    , (int)EthernetNetworkError.NoNetworks
                    , Omron.Alranor.Modules.SystemLibrary.Properties.Resources.ErrNoNetworks);
            }

            foreach (NetworkInterface n in netcards)
            {
                // Counts addresses added for this interface, so an Ethernet adapter with none can
                // still appear as Inactive when all is set.
                int count = 0;
                if (n.OperationalStatus != OperationalStatus.Up)
                {
                    if (all && n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        networkList.Add(new EthernetNetwork(
                             IPAddress.Parse("0.0.0.0")
                             , IPAddress.Parse("0.0.0.0"), n.Name
                             , n.Description
                             , n.Id, NetworkStatus.Unknown));
                    }
                    continue;
                }

                // Don't get IP address for USB-Ppp interface if USBDirectLine
                // is using by Address checking.
                // Becase, For USB-D-LINE device, interface addess disapears when Device rests
                // by forcing initialization.
                if (srcAddress != null && n.NetworkInterfaceType == NetworkInterfaceType.Ppp
                    && n.Name.Contains("OMRON USB DirectLine"))
                {
                    // If the route's source address belongs to this PPP interface, the caller is
                    // told to use the USB link; this runs for local and routed destinations alike.
                    foreach (UnicastIPAddressInformation udd in n.GetIPProperties().UnicastAddresses)
                    {
                        if (srcAddress.Equals(udd.Address))
                        {
                            throw new UnexpectedRouteException(RouteError.DestinationShouldUseUsbDirect);
                        }
                    }
                }

                if (isLocal && n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    IPInterfaceProperties p = n.GetIPProperties();

                    foreach (UnicastIPAddressInformation ipaddress in p.UnicastAddresses)
                    {
                        // IPv6 and 169.254.x.x addresses are never listed.
                        if (ipaddress.Address.AddressFamily != AddressFamily.InterNetwork
                            || IsLinkLocal(ipaddress.Address))
                        {
                            continue;
                        }

                        // if NOT exist srcAddress, add always
                        if ((srcAddress == null) || (srcAddress.Equals(ipaddress.Address)))
                        {
                            // Without a destination each remaining IPv4 address gets its own
                            // entry, so an adapter with two addresses yields two networks.
                            networkList.Add(new EthernetNetwork(
                                      ipaddress.Address
                                    , ipaddress.IPv4Mask
                                    , n.Name
                                    , n.Description
                                    , n.Id));
                            count++;
                        }
                    }

                    if (count == 0)
                    {
                        if (all)
                        {
                            networkList.Add(new EthernetNetwork(
                                          IPAddress.Parse("0.0.0.0")
                                        , IPAddress.Parse("0.0.0.0")
                                        , n.Name
                                        , n.Description
                                        , n.Id, NetworkStatus.Inactive));
                        }
                    }
                }
            }
            // OrderBy is stable, so entries from the same adapter keep their address order.
            return new NetworkCollection(networkList.OrderBy(network => network.Name).ToList());
        }

		/// <summary>
		/// Ethernet is the only network type reported.
		/// </summary>
		public string[] GetNetworkTypes()
		{
			string[] networkTypes = {"Ethernet"};
			return networkTypes;
		}
	}
}
