/*
 * Picks a link-local 169.254.x.x address and probes it with ARP on a worker thread. It posts a
 * success message with the address once a candidate gets no reply to any probe, and a failure
 * message when conflicts or errors run out. A reply marks the candidate as rejected and draws a
 * new random one, skipping last octets 0 and 255 and any address in the reject list. Probe counts,
 * waits and retry limits all come from ServiceInfo.Setting.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using Omron.Alranor.Modules.ServiceFrameworks;
using System.Collections.Generic;
using PacketDotNet;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// アドレスリクエストスレッドクラス
	/// </summary>
	public class AddressRequest : ArpThreadBase
	{

        /// <summary>IPアドレス</summary>
        private uint NetworkAddress = 
            ntohl(inet_addr("169.254.0.0"));

        /// <summary>
        /// The current candidate. SetNextIPAddress replaces it after each conflict, and it is the
        /// address reported on success.
        /// </summary>
        private IPAddress mTryIPAddress;
        private Random mRandom;
        private List<String> mRejectList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AddressRequest(MessageQueue messages, IPAddress dstAddress, IPAddress srcAddress, string id, PhysicalAddress mac)
            : base(messages, srcAddress, id, mac)
		{
            mTryIPAddress = dstAddress;
            // Seeded from the MAC's hash code rather than the clock, so both the candidates and
            // the probe intervals follow from the adapter's hardware address.
            mRandom = new Random(mac.GetHashCode());
            mRejectList = new List<String>();

            byte[] leaseip = mTryIPAddress.GetAddressBytes();
            if (leaseip[0] != 169 || leaseip[1] != 254)
            {
                SetNextIPAddress();
            }
        }

        public void SetNextIPAddress()
        {
            do
            {
                uint hostPart = (uint)mRandom.Next(256, 65279);
                uint address = NetworkAddress + hostPart;
                this.mTryIPAddress = new IPAddress(htonl(address));

                AutoIpLogger.ArpTrace.TraceInformation(string.Format("Try IP {0}", mTryIPAddress));
            } while ((mTryIPAddress.GetAddressBytes()[3] == 0 || (mTryIPAddress.GetAddressBytes()[3] == 255 || RejectList.Contains(mTryIPAddress.ToString()))));
            AutoIpLogger.ArpTrace.TraceInformation("Challenge next IP " + mTryIPAddress.ToString());
        }

        public List<String> RejectList
        {
            get { return mRejectList; }
        }

        /// <summary>
        /// Returns a random wait in ms, used for every probe except the last. The range is
        /// ProbeMin..ProbeMax-1 when both are positive and ProbeMax &gt;= ProbeMin, and 1000..1999
        /// otherwise. With equal bounds Next returns the bound itself, so 1500/1500 gives 1500.
        /// </summary>
        private int GetInterval()
        {
            int max = 2000;
            int min = 1000;

            // The difference is taken in long so that extreme settings cannot overflow int.
            long diff = (long)ServiceInfo.Setting.ProbeMax - (long)ServiceInfo.Setting.ProbeMin;
            if( ServiceInfo.Setting.ProbeMax > 0 &&
                ServiceInfo.Setting.ProbeMin > 0 &&
                diff >= 0 )
            {
                max = ServiceInfo.Setting.ProbeMax;
                min = ServiceInfo.Setting.ProbeMin;
            }

            return mRandom.Next(min, max);
        }

		/// <summary>
		/// アドレスリクエストスレッド本体
		/// </summary>
		public override void DoWork()
		{

            int exceptionCounter = 0;

            // ProbeWait delays the first probe once per run, not once per candidate.
            Thread.Sleep(ServiceInfo.Setting.ProbeWait);

            // The bound is inclusive: MaxConflicts 2 allows three candidates before
            // AddressNumExceeded is posted.
            for(int lp2 = 0; lp2 <= ServiceInfo.Setting.MaxConflicts; lp2++)
            {
                // The error budget resets for each new candidate, not for each probe.
                exceptionCounter = 0;

                for (int lp1 = 0; lp1 < ServiceInfo.Setting.ProbeNum; lp1++)
                {
                    // A stop request ends the run without posting any message.
                    if (mStopRequested)
                    {
                        AutoIpLogger.ArpTrace.TraceInformation("Address Request Aborted");
                        ReleasePacket();

                        return;
                    }

                    try
                    {
                        // The ARP socket is reopened for every probe. Once Stop has been called,
                        // InitialPacket throws InvalidOperationException, and the first catch
                        // turns that into a quiet end.
                        InitialPacket();

                        packet.SendArp(mTryIPAddress);
                        ArpPacket arp;
                        // The last probe waits AnnounceWait instead of a random interval, and
                        // silence after it counts as success.
                        if (lp1 == ServiceInfo.Setting.ProbeNum - 1)
                        {
                            arp = packet.ReceiveArp(mTryIPAddress, ServiceInfo.Setting.AnnounceWait);
                        }
                        else
                        {
                            arp = packet.ReceiveArp(mTryIPAddress, this.GetInterval());
                        }

                        // Any ARP reply for the candidate means another host already uses it.
                        if (arp != null)
                        {
                            AutoIpLogger.ArpTrace.TraceInformation(
                                "Found host that has same IP . MAC is " + 
                                arp.SenderHardwareAddress.ToString());
                            // The conflicting address is kept so that later draws skip it. The
                            // break moves on to the next candidate without finishing ProbeNum.
                            mRejectList.Add(mTryIPAddress.ToString());
                            this.SetNextIPAddress();
                            break;
                        }

                        if(lp1 == ServiceInfo.Setting.ProbeNum - 1)
                        {
                            AutoIpLogger.ArpTrace.TraceInformation("Address Request Success " + mTryIPAddress.ToString());
                            PostSuccessMessage();
                            this.ReleasePacket();
                            return;
                        }
                    }
                    catch(InvalidOperationException ex)
                    {
                        AutoIpLogger.ArpTrace.TraceWarning("Address Request Error:" + ex.Message);
                        this.ReleasePacket();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other errors repeat the same probe after 100 ms, with lp1-- cancelling
                        // the loop's increment. More than SendArpRetry errors for one candidate
                        // posts FailedToReadIPAddress.
                        exceptionCounter++;
                        AutoIpLogger.ArpTrace.TraceWarning("Address Request Error(" + exceptionCounter + ") : " + ex);

                        if (exceptionCounter > ServiceInfo.Setting.SendArpRetry)
                        {
                            AutoIpLogger.ArpTrace.TraceWarning("Address Request Failed.");

                            PostFailMessage(AutoIpError.FailedToReadIPAddress);

                            this.ReleasePacket();
                            return;
                        }

                        Thread.Sleep(100);
                        lp1--;
                    }
                }
            }

            // Reached only when every candidate hit a conflict, or when ProbeNum is 0 and the
            // inner loop never runs.
            PostFailMessage(AutoIpError.AddressNumExceeded);
 
            this.ReleasePacket();

            AutoIpLogger.ArpTrace.TraceInformation("Address Request Done");

		}

        private void PostFailMessage(AutoIpError err)
        {
            //アドレス取得に失敗
            PostMessage(new AutoIPFailedMessage(err));
        }

		/// <summary>
		/// アドレス取得成功し、PostSuccessMessage
		/// </summary>
        private void PostSuccessMessage()
        {
            //アドレス取得に成功
            PostMessage(new AutoIPSuccessMessage(mTryIPAddress));
        }


        [DllImport("ws2_32.dll", EntryPoint = "inet_addr", ExactSpelling = true)]
        private static extern uint inet_addr([In, MarshalAs(UnmanagedType.LPStr)] string cp);
        [DllImport("ws2_32.dll", EntryPoint = "ntohl", ExactSpelling = true)]
        private static extern uint ntohl([In] uint network);
        [DllImport("ws2_32.dll", EntryPoint = "htonl", ExactSpelling = true)]
        private static extern uint htonl([In] uint host);
	}
}
