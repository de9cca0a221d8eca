/*
 * Announces the address the agent has just added (RFC 3927: ANNOUNCE_NUM ARP announcements,
 * ANNOUNCE_INTERVAL apart, the own address as sender and target), until done or stopped. A host
 * seen using the address meanwhile is logged.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Omron.Alranor.Modules.ServiceFrameworks;
using PacketDotNet;

namespace Omron.Alranor.Modules.AutoIP
{
    public class AddressAdvertise : ArpThreadBase
    {
        private const int ANNOUNCE_NUM = 2;
        private const int ANNOUNCE_INTERVAL = 2000;

        private IPAddress mDstAddress;

        public AddressAdvertise(MessageQueue messages, IPAddress dstAddress, IPAddress srcAddress, string id, PhysicalAddress mac)
            : base(messages, srcAddress, id, mac)
        {
            mDstAddress = dstAddress;
        }

        public override void DoWork()
        {
            for (int i = 0; i < ANNOUNCE_NUM; i++)
            {
                if (mStopRequested)
                {
                    break;
                }
                try
                {
                    InitialPacket();
                    packet.SendArp(mDstAddress);
                    ArpPacket arp = packet.ReceiveArp(mDstAddress, ANNOUNCE_INTERVAL);
                    if (arp != null)
                    {
                        AutoIpLogger.ArpTrace.TraceWarning("Found host that has same IP " + mDstAddress + ". MAC is " + arp.SenderHardwareAddress);
                    }
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    AutoIpLogger.ArpTrace.TraceWarning("Address Advertise Error : " + ex.Message);
                    break;
                }
            }
            ReleasePacket();
            AutoIpLogger.ArpTrace.TraceInformation("Address Advertise Done " + mDstAddress);
        }
    }
}
