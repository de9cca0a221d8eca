/*
 * Declares enums and structs that mirror the OS adapter-info layout. Each string field is a
 * fixed-size inline buffer and each list head is embedded by value, so the struct sizes depend on
 * these constants.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using Omron.Alranor.Modules.ServiceFrameworks;
using IPAddress = System.Net.IPAddress;


namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// The members are fixed to the numeric codes the OS uses for adapter types, because the Type
    /// field of IPAdapterInfo is marshalled straight into this enum.
    /// </summary>
    public enum IPAdapterType_T
    {
        UnknownOrOther = 1,
        Ethernet = 6,
        Tokenring = 9,
        FDDI = 15,
        PPP = 23,
        Loopback = 24,
        SLIP = 28
    }
    public enum NodeType_T
    {
        Broadcast = 1,
        PeerToPeer = 2,
        Mixed = 4,
        Hybrid = 8
    }

    /// <summary>
    /// Each entry holds dotted IPv4 text in 16 characters, enough for 15 digits and dots plus a
    /// terminator. NextPointer links to the next entry in native memory.
    /// </summary>
    public struct IPAddrString
    {
        public IntPtr NextPointer; //ptr 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPAddressString;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPMaskString;
        public int Context;
    }

    /// <summary>
    /// The first entry of each address list is embedded by value, and any later entries are reached
    /// through NextPointer. AddressLength tells how many of the 8 Address bytes are valid.
    /// </summary>
    public struct IPAdapterInfo
    {
        public IntPtr NextPointer;
        public int ComboIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
        public string Description;
        public int AddressLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Address;
        public int Index;
        public IPAdapterType_T Type;
        public int DhcpEnabled;
        public IntPtr CurrentIPAddress;
        public IPAddrString IPAddressList;
        public IPAddrString GatewayList;
        public IPAddrString DhcpServer;
        public bool HaveWins;
        public IPAddrString PrimaryWinsServer;
        public IPAddrString SecondaryWinsServer;
        public int LeaseObtained;
        public int LeaseExpires;
    }
}
