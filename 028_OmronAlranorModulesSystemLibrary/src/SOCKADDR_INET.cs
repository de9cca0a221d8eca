namespace Omron.Alranor.Modules.SystemLibrary
{
    using System;
    using System.Runtime.InteropServices;

    //
    // typedef struct _NET_LUID {
    // union {
    //     _Anonymous3_ Info;
    //         ULONG64      Value;
    //   } ;
    // }NET_LUID , *PNET_LUID;

    [StructLayout(LayoutKind.Sequential)]
    public struct _NET_LUID
    {
        /// <summary>
        /// Only the 64-bit Value member of the union is mapped; it has the same 8-byte size as the
        /// native type.
        /// </summary>
        public ulong Value;
    }

    //
    // typedef struct sockaddr {
    //  ADDRESS_FAMILY  sa_family;           /* address family */
    //  CHAR            sa_data[14];         /* up to 14 bytes of direct address */
    // } SOCKADDR, *PSOCKADDR, *LPSOCKADDR;

    [StructLayout(LayoutKind.Sequential)]
    public struct sockaddr
    {
        private ushort sa_family; /* address family */
        /// <summary>
        /// Declared as a single byte, so the marshaled size does not match the native 16-byte
        /// struct; none of the imports shown here use it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        private byte sa_data; /* up to 14 bytes of direct address */
    }

    //    = typedef struct in_addr { //see winsock2.h 
    //        union {
    //            struct { UCHAR s_b1,s_b2,s_b3,s_b4; } S_un_b;
    //            struct { USHORT s_w1,s_w2; } S_un_w;
    //            ULONG S_addr;
    //        } S_un;
    //    } IN_ADDR, *PIN_ADDR, *LPIN_ADDR;

    [StructLayout(LayoutKind.Sequential)]
    public struct SOCKADDR_IN
    {
        /// <summary>
        /// Field order and sizes follow the native sockaddr_in: 2+2+4+8 = 16 bytes. sin_addr is in
        /// network byte order, the same as IPAddress.Address.
        /// </summary>
        public short sin_family;
        public ushort sin_port;
        public uint sin_addr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] sin_zero;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SOCKADDR_IN6
    {
        public short sin6_family;
        public ushort sin6_port;
        public uint sin6_flowinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sin6_addr;
        public uint sin6_scope_id;
    }

    /// <summary>
    /// Both members start at offset 0 as in the native union, so the IPv6 view (28 bytes) sets the
    /// size. Only Ipv4 is read here.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SOCKADDR_INET
    {
        [FieldOffset(0)]
        public SOCKADDR_IN Ipv4;
        [FieldOffset(0)]
        public SOCKADDR_IN6 Ipv6;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IP_ADDRESS_PREFIX { //route prefix (address + prefix length)
        public SOCKADDR_INET        Prefix;
        /// <summary>
        /// Sequential layout pads after this byte, so the prefix takes 32 bytes in all.
        /// </summary>
        public byte          PrefixLength;
    };

    // typedef struct MIB_IPFORWARDROW {
    //   DWORD dwForwardDest;      /* destination IP address */
    //   DWORD dwForwardMask;      /* destination IP subnet mask */
    //   DWORD dwForwardPolicy;    /* conditions for multi-path routes */
    //   DWORD dwForwardNextHop;   /* IP address of next hop */
    //   IF_INDEX dwForwardIfIndex;/* index of interface */
    //   union {
    //       DWORD dwForwardType;  /* route type */
    //       MIB_IPFORWARD_TYPE ForwardType;
    //   };
    //   union {
    //       DWORD dwForwardProto; /* routing protocol */
    //       MIB_IPFORWARD_PROTO ForwardProto;
    //   };
    //   DWORD dwForwardAge;       /* age of route (in seconds) */
    //   DWORD dwForwardNextHopAS; /* AS number of next hop */
    //   DWORD dwForwardMetric1;   /* primary routing metric */
    //   DWORD dwForwardMetric2;   /* alternative routing metric */
    //   DWORD dwForwardMetric3;   /* alternative routing metric */
    //   DWORD dwForwardMetric4;   /* alternative routing metric */
    //   DWORD dwForwardMetric5;   /* alternative routing metric */
    // } MIB_IPFORWARDROW,*PMIB_IPFORWARDROW;
    //RFC 1354 IP Forwarding Table MIB

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_IPFORWARDROW
    {
        /// <summary>
        /// These 14 DWORDs are in the native order; changing the order or a type would shift every
        /// field that follows.
        /// </summary>
        public uint Dest;
        public uint Mask;
        public uint Policy;
        public uint NextHop;
        public uint IfIndex;
        /// <summary>
        /// A value of 3 means a local route, and the browser checks for it to decide whether the
        /// destination is on-link.
        /// </summary>
        public uint Type;
        public uint Proto;
        public uint Age;
        public uint NextHopAS;
        public uint Metric1;
        public uint Metric2;
        public uint Metric3;
        public uint Metric4;
        public uint Metric5;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_IPFORWARD_ROW2
    {
        public _NET_LUID InterfaceLuid;
        public uint InterfaceIndex;

        public IP_ADDRESS_PREFIX DestinationPrefix;
        /* route destination */
        public SOCKADDR_INET NextHop;
        public ushort SitePrefixLength;              /* SitePrefixLength */
        public uint ValidLifetime;                   /* lifetimes in seconds */
        public uint PreferredLifetime;               /* lifetimes in seconds */
        public uint Metric;                          /* route Metric */
        public uint Protocol;                        /* MIB_IPFORWARD_PROTO */
        /// <summary>
        /// C# bool marshals as a 4-byte Win32 BOOL by default while the native fields are single
        /// bytes, so Age and Origin may not line up. Only NextHop, which comes earlier, is read
        /// here.
        /// </summary>
        public bool Loopback;
        public bool AutoconfigureAddress;            /* created by address conf */
        public bool Publish;
        public bool Immortal;
        public uint Age;                             /* in seconds */
        public uint Origin;                          /* MIB_IPPROTO_* */
    };
}
