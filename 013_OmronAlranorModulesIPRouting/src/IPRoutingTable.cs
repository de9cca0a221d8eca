using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net;

namespace Omron.Alranor.Modules.IPRouting
{
    /// <summary>
    ///  Provides access to the IP routing table (MIB-II compatible)
    ///  using the IP Helper API.
    /// </summary>
    /// 
    public class IPRoutingTable
    {
       //  Deletes an existing route from the computer
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAsAttribute(UnmanagedType.U4)]
        public static extern int DeleteIpForwardEntry(ref MIB_IPFORWARDROW pRoute);

        // Adds a new route to the computer
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAsAttribute(UnmanagedType.U4)]
        public static extern int CreateIpForwardEntry (ref MIB_IPFORWARDROW pRoute);

        // Sets an existing route
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAsAttribute(UnmanagedType.U4)]
        public static extern int SetIpForwardEntry(ref MIB_IPFORWARDROW pRoute) ;       

        [DllImport("iphlpapi.dll")]
        [return: MarshalAsAttribute(UnmanagedType.U4)]
        public static extern int GetIpAddrTable(IntPtr pIpAddrTable, ref Int32 pdwSize, bool bOrder) ;
        
        //Retrieves the IPv4 routing table
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAsAttribute(UnmanagedType.U4)]
        public static extern int GetIpForwardTable(byte[] pIpForwardTable, out Int32 pdwSize, bool bOrder) ;

        /// <summary>
        /// Adds a route to the MIB route table
        /// </summary>
        /// <param name="destination">Destination IP Address</param>
        /// <param name="netmask">Subnet mask.</param>
        /// <param name="gatewayAddress">Gateway IP Address</param>
        /// <param name="interfaceAddress">Local Interface IP Address</param>
        /// <param name="metric">Route metric to be assigned </param>
        public static void AddEntry(IPAddress destination, IPAddress netmask,
            IPAddress gatewayAddress, IPAddress interfaceAddress, int metric)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (netmask == null)
            {
                throw new ArgumentNullException("netmask");

            }

            if (gatewayAddress == null)
            {
                throw new ArgumentNullException("gatewayAddress");
            }

            if (interfaceAddress == null)
            {
                throw new ArgumentNullException("interfaceAddress");

            }

            MIB_IPFORWARDROW route = CreateIpForwarRow(destination, netmask,
                gatewayAddress, interfaceAddress, metric);

            // A non-zero result is the Win32 error code; it is wrapped so the caller sees both the
            // raw number and its system message.
            int result = CreateIpForwardEntry(ref route);
            if (result != 0)
            {
                Win32Exception win32Exception = new Win32Exception(result);
                throw new InvalidOperationException("IP Helper Error : " + result, win32Exception);
            }
        }

        /// <summary>
        /// Converts an IP address into a network address
        /// based upon the supplied subnet mask.
        /// </summary>
        /// <param name="ipaddress">
        /// The IP Address.
        /// </param>
        /// <param name="subnet">
        /// The subnet mask.
        /// </param>
        /// <returns>
        /// A <see cref="System.Net.IPAddress"/>
        /// indicating the network address.
        /// </returns>
        public static IPAddress ToNetworkAddress(IPAddress ipaddress, IPAddress subnet)
        {
            // Check parameter.
            if (ipaddress == null)
            {
                throw new ArgumentNullException("ipaddress");
            }
            if (subnet == null)
            {
                throw new ArgumentNullException("subnet");
            }

            // Both addresses must be IPv4: the result array holds four bytes, and a longer address
            // would overrun it.
            byte[] ip = ipaddress.GetAddressBytes(),
                mask = subnet.GetAddressBytes();

            byte[] masked = new byte[4];

            // Combine each octet.
            for (int i = 0; i < ip.Length; i++)
            {
                masked[i] = (byte)(ip[i] & mask[i]);
            }

            StringBuilder maskedaddress = new StringBuilder();

            // Store the combined as a string.
            maskedaddress.AppendFormat("{0}.{1}.{2}.{3}",
                masked[0], masked[1], masked[2], masked[3]);

            // Return as an IP address.
            return IPAddress.Parse(maskedaddress.ToString());
        }

         /// 
        /// Creates a fully populated MIB_IPFORWARDROW from the input Parameters
        /// 
        /// IP Address of the network destination
        /// Subnet mask of the destination. Can be set to 255.255.255.255 for a host route
        /// IP Address of the gateway
        /// IP interface (Local) address
        /// Route metric
        /// Fully populated MIB_IPFORWARDROW structure
        private static MIB_IPFORWARDROW CreateIpForwarRow(IPAddress destination, IPAddress subnet, IPAddress gatewayAddress, IPAddress interfaceAddress, int metric)
        {
            MIB_IPFORWARDROW route;

            uint interfaceIndex = GetInterfaceIndex(interfaceAddress);
            // An address that no local adapter holds gives index 0, and the route is rejected
            // before any table change is tried.
            if (interfaceIndex == 0)
            {
                throw new ArgumentException("Adapter is not found.");
            }
            IPAddress network = ToNetworkAddress(destination, subnet);

            

            route = new MIB_IPFORWARDROW();
            // IPAddress.Address keeps the octets in network order inside the long, which is the
            // same layout the IP Helper row expects, so the value is stored without swapping.
            route.dwForwardDest = Convert.ToUInt32(network.Address);
            route.dwForwardMask = Convert.ToUInt32(subnet.Address);                // Subnet mask
            route.dwForwardAge = UInt32.MaxValue;                                               // Not relevant        
            route.dwForwardPolicy = Convert.ToUInt32(0);                                        // Policies not supported                        
            route.dwForwardNextHop = Convert.ToUInt32(gatewayAddress.Address);     // Gateway IP Address
            route.dwForwardIfIndex = interfaceIndex;                                            // Local Interface
            // Type 4 marks the next hop as a remote gateway rather than a directly attached
            // network.
            route.dwForwardType = Convert.ToUInt32(4);                                          // ROUTE TYPE 4 = remote , 3 = local
            route.dwForwardProto = Convert.ToUInt32(3);                                         // ROUTE PROTOCOL 3 = static, 2 = local
            // This overwrites the UInt32.MaxValue set above, so the age sent to the API is always
            // 0.
            route.dwForwardAge = Convert.ToUInt32(0);                                           // Not Relevant                                        
            route.dwForwardNextHopAS = Convert.ToUInt32(0);                                     // Not Relevant                                        
            // Only the first metric is used; the others are set to -1.
            route.dwForwardMetric1 = metric;                                                             // Route metric
            route.dwForwardMetric2 = -1;                                                             // Not Relevant, Not Used
            route.dwForwardMetric3 = Convert.ToInt32(-1);
            route.dwForwardMetric4 = Convert.ToInt32(-1);
            route.dwForwardMetric5 = Convert.ToInt32(-1);

            return route;
        }

        /// <summary>
        ///  Gets the interface index of the adapter with the IP
        ///  address passed in.
        /// </summary>
        /// <param name="interfaceAddress">The IP address of the interface</param>
        /// <returns>The Index of the interface </returns>
        public static uint GetInterfaceIndex(IPAddress interfaceAddress)
        {
            uint interfaceIndex = 0;
            // Convert.ToUInt32 throws OverflowException for an IPv6 address, whose Address
            // property cannot be read, and a null address fails here before any native call.
            UInt32 address = Convert.ToUInt32(interfaceAddress.Address);

            IntPtr buffer = IntPtr.Zero;
            Int32 buffSize = 0;
            // The first call passes no buffer only to learn the required size in buffSize; its
            // result is overwritten by the second call.
            int result = GetIpAddrTable(IntPtr.Zero, ref buffSize, false);
            try
            {
                // The buffer is released in the finally block even when the second call fails and
                // throws.
                buffer = Marshal.AllocHGlobal(buffSize);
                result = GetIpAddrTable(buffer, ref buffSize, false);
                if (result != 0)
                {
                    throw new  Win32Exception(result) ;
                }
                
                Type infoType = typeof (MIB_IPADDRROW);
                Int32 numEntries = Marshal.ReadInt32(buffer);
                // The table starts with a 4-byte entry count, so rows begin 4 bytes into the
                // buffer and are read back to back at the struct's marshalled size.
                IntPtr buffIndex = buffer + 4;
                while (numEntries-- > 0)
                {
                    MIB_IPADDRROW addrRow = (MIB_IPADDRROW)(Marshal.PtrToStructure(buffIndex, infoType));
                    // Both values are compared as the raw 32-bit form of the address, so no
                    // byte-order conversion is needed on either side; if several rows match, the
                    // last one wins.
                    if (address == addrRow.dwAddr)
                    {
                        interfaceIndex = addrRow.dwIndex ;
                    }
                    buffIndex += Marshal.SizeOf(infoType);
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            // Returns 0 when no adapter holds the address; callers treat 0 as "not found".
            return interfaceIndex;
        }


        /// <summary>
        /// Field order and sizes mirror the native row that GetIpAddrTable writes, because rows are
        /// read straight from unmanaged memory; reordering or resizing fields misreads every entry
        /// after the first.
        /// </summary>
        private struct MIB_IPADDRROW
        {
            public UInt32 dwAddr;
            public UInt32 dwIndex;  // interface index
            public UInt32 dwMask;
            public UInt32 dwBCastAddr;
            public UInt32 dwReasmSize;
            public UInt16 unused1;
            public UInt16 unused2;
        }

        /// <summary>
        /// Represents the elements of a row in the MIB-II IP Route Table
        /// </summary>
        public struct MIB_IPFORWARDROW
        {
            /// <summary>
            /// Fields are passed by reference to native code in this order, so they must stay in
            /// the layout the IP Helper API defines.
            /// </summary>
            public UInt32 dwForwardDest;
            public UInt32 dwForwardMask;
            public UInt32 dwForwardPolicy;
            public UInt32 dwForwardNextHop;
            public UInt32 dwForwardIfIndex;
            public UInt32 dwForwardType;
            public UInt32 dwForwardProto;
            public UInt32 dwForwardAge;
            public UInt32 dwForwardNextHopAS;
            public int dwForwardMetric1;
            public int dwForwardMetric2;
            public int dwForwardMetric3;
            public int dwForwardMetric4;
            public int dwForwardMetric5;
        }

       
        /// <summary>
        /// Represents the MIB-II IP Route Table
        /// </summary>
        public struct MIB_IPFORWARDTABLE
        {
            public int dwNumEntries;
            public MIB_IPFORWARDROW[] table; 
        }

        /// <summary>
        /// Deletes an entry from the routing table
        /// </summary>
        /// <param name="destination">Destination IP Address</param>
        /// <param name="netmask">Netmask</param>
        public static void DeleteEntry(IPAddress destination, IPAddress netmask,
            IPAddress gatewayAddress, IPAddress interfaceAddress)
        {
            // The row is rebuilt from the same inputs used to add the route, so destination, mask,
            // gateway and adapter must match the existing route for the delete to find it; the
            // metric passed here is -1.
            MIB_IPFORWARDROW route = CreateIpForwarRow(destination, netmask, gatewayAddress, interfaceAddress, -1);
            int result = DeleteIpForwardEntry(ref route);
            if (result != 0)
            {
                Win32Exception win32Exception = new Win32Exception(result);
                throw new InvalidOperationException("IP Helper Error : " + result, win32Exception);
            }
        }

        
    }
}
