/*
 * ARP on one adapter, through SharpPcap and the system's packet capture library (libpcap; WinPcap
 * on Windows). SendArp broadcasts an ARP request from the adapter's MAC and the given source address
 * (0.0.0.0 makes an RFC 3927 probe, the own address an announcement). ReceiveArp waits for a packet
 * that conflicts with the target address: one from another MAC whose sender address is the target,
 * or another host's probe for it. Stop makes a pending or later call throw InvalidOperationException,
 * which the ARP threads take as "stopped"; device errors come as other exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;

namespace Omron.Alranor.Modules.AutoIP
{
    public class ArpSocket
    {
        /// <summary>
        /// Read timeout of the capture, and the pause of a receive that found no packet: how soon a
        /// pending receive sees Stop or its own end.
        /// </summary>
        private const int ReadTimeout = 20;

        private readonly string mAdapterId;
        private readonly IPAddress mSrcAddress;
        private readonly PhysicalAddress mMac;
        private LibPcapLiveDevice mDevice;
        private volatile bool mStopped;

        public ArpSocket(string adapterId, string srcIp, PhysicalAddress mac)
        {
            mAdapterId = adapterId;
            mSrcAddress = IPAddress.Parse(srcIp);
            mMac = mac;
        }

        public bool IsOpened
        {
            get { return mDevice != null; }
        }

        /// <summary>
        /// Opens the capture device of the adapter: the one named by its id (on Windows the device
        /// name ends with the adapter's GUID).
        /// </summary>
        public void Open()
        {
            CheckStopped();
            LibPcapLiveDevice device = null;
            foreach (LibPcapLiveDevice candidate in LibPcapLiveDeviceList.New())
            {
                if (candidate.Name == mAdapterId || candidate.Name.EndsWith(mAdapterId, StringComparison.OrdinalIgnoreCase))
                {
                    device = candidate;
                    break;
                }
            }
            if (device == null)
            {
                throw new IOException("No capture device for the adapter " + mAdapterId);
            }
            device.Open(DeviceModes.MaxResponsiveness, ReadTimeout);
            try
            {
                // Non-blocking: libpcap's read timeout does not end a read that sees no packet at
                // all on Linux.
                device.NonBlockingMode = true;
                device.Filter = "arp";
            }
            catch
            {
                device.Close();
                throw;
            }
            mDevice = device;
        }

        public void Close()
        {
            LibPcapLiveDevice device = mDevice;
            mDevice = null;
            if (device != null)
            {
                device.Close();
            }
        }

        public void Stop()
        {
            mStopped = true;
        }

        public void SendArp(IPAddress target)
        {
            CheckStopped();
            ArpPacket arp = new ArpPacket(ArpOperation.Request, PhysicalAddress.Parse("00-00-00-00-00-00"), target, mMac, mSrcAddress);
            EthernetPacket ethernet = new EthernetPacket(mMac, PhysicalAddress.Parse("FF-FF-FF-FF-FF-FF"), EthernetType.Arp);
            ethernet.PayloadPacket = arp;
            mDevice.SendPacket(ethernet);
        }

        /// <summary>
        /// The first packet within timeoutMs that shows another host using or probing the target
        /// address; null when none comes.
        /// </summary>
        public ArpPacket ReceiveArp(IPAddress target, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                CheckStopped();
                PacketCapture capture;
                if (mDevice.GetNextPacket(out capture) != GetPacketStatus.PacketRead)
                {
                    System.Threading.Thread.Sleep(ReadTimeout);
                    continue;
                }
                RawCapture raw = capture.GetPacket();
                ArpPacket arp = Packet.ParsePacket(raw.LinkLayerType, raw.Data).Extract<ArpPacket>();
                if (arp == null || arp.SenderHardwareAddress.Equals(mMac))
                {
                    continue;
                }
                if (arp.SenderProtocolAddress.Equals(target) ||
                    (arp.SenderProtocolAddress.Equals(IPAddress.Any) && arp.Operation == ArpOperation.Request && arp.TargetProtocolAddress.Equals(target)))
                {
                    return arp;
                }
            }
            return null;
        }

        private void CheckStopped()
        {
            if (mStopped)
            {
                throw new InvalidOperationException("The ARP socket was stopped.");
            }
        }
    }
}
