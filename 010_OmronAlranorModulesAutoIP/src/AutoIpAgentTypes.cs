/*
 * The agent's state interface (the handlers its context registers), the media-sense and
 * address-change messages, and FIXED_INFO as iphlpapi lays it out.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    public interface IAutoIPAgentState : IAgentState
    {
        AutoIPState State { get; }

        void OnLinkUp();
        void OnLinkDown(bool isMoratrium);
        void OnAdapterDisabled();
        void OnAutoIPSuccess(IPAddress address);
        void OnAutoIPFailed(AutoIpError err);
        void OnSuspend(MessageAsyncResult async, AutoIpError err);
        void OnResume(MessageAsyncResult async);
        void OnAddressChange(bool dhcpEnabled, string[] ipAddresses);
        void Dispose();
    }

    public class LinkUpMessage : MessageBase, IMessage
    {
        public int EventType
        {
            get { return (int)AutoIpEventType.LinkUp; }
        }

        public object[] Args
        {
            get { return new object[0]; }
        }
    }

    public class AdapterDisabledMessage : MessageBase, IMessage
    {
        public int EventType
        {
            get { return (int)AutoIpEventType.AdapterDisabled; }
        }

        public object[] Args
        {
            get { return new object[0]; }
        }
    }

    public class AddressChangeMessage : MessageBase, IMessage
    {
        private bool mDhcpEnabled;
        private string[] mAddresses;

        public AddressChangeMessage(bool dhcpEnabled, string[] addresses)
        {
            mDhcpEnabled = dhcpEnabled;
            mAddresses = addresses;
        }

        public int EventType
        {
            get { return (int)AutoIpEventType.AddressChange; }
        }

        public object[] Args
        {
            get { return new object[] { mDhcpEnabled, mAddresses }; }
        }
    }

    public struct FixedInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IPConfigConst.MAX_HOSTNAME_LEN + 4)]
        public string HostName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IPConfigConst.MAX_DOMAIN_NAME_LEN + 4)]
        public string DomainName;
        public IntPtr CurrentDnsServer;
        public IPAddrString DnsServerList;
        public NodeType_T NodeType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IPConfigConst.MAX_SCOPE_ID_LEN + 4)]
        public string ScopeId;
        public int EnableRouting;
        public int EnableProxy;
        public int EnableDns;
    }
}
