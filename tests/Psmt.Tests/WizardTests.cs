using System.Net.Sockets;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.Model.Communication;
using Xunit;

namespace Psmt.Tests
{
    /// <summary>The communication-setting wizard (VM_ConnectMainWindow and its panels) against the
    /// power-supply stand-in, step by step as the panels call the Model.</summary>
    public class WizardTests
    {
        public WizardTests()
        {
            Tool.NewProject();
        }

        /// <summary>ConnectInfo: a fixed address typed into the masked box ("127.__0.__0.__2"), then
        /// Next (the address check) and the ConnectSupply panel's read of the product code.
        /// (ProjectDataService.CheckInputAddressData, which pads the box's text, cannot be called
        /// under Mono: its overload for WPF's TextChange makes Mono load PresentationFramework.)</summary>
        static int Connect(string ip)
        {
            CommunicationService.W_ipAddress = ip;
            Assert.True(ProjectDataService.CheckIPAddress(CommunicationService.W_ipAddress));
            return CommunicationService.GetDeviceInfo();
        }

        [Fact]
        public void WritesTheIPSettingResetsAndReconnectsToTheNewAddress()
        {
            using (new StandIn("ip=127.0.0.2,code=0x0106,serial=4242"))
            {
                // Edit page, communication-setting button of unit 1.
                ProjectDataService.SelectedDeviceInGroup(0);
                Assert.Equal(0, Connect("127.__0.__0.__2"));
                Assert.Equal("S8VK-X06012-EIP", CommunicationService.W_productName);

                // DownloadInfo: fixed IP, the new address, mask and gateway, and their checks.
                CommunicationService.W_type = ConnectType.FixedIPAddress;
                CommunicationService.W_ipAddress2 = "127.__0.__0.__9";
                CommunicationService.W_subnet = "255.__0.__0.__0";
                CommunicationService.W_defaultGW = "";
                Assert.True(ProjectDataService.CheckIPAddress(CommunicationService.W_ipAddress2));
                Assert.True(ProjectDataService.DoubleCheckIPAddress(CommunicationService.W_ipAddress2));
                Assert.True(ProjectDataService.CheckSubnetmask(CommunicationService.W_subnet));

                // DownloadSupply: write, reset, wait for the unit on its new address.
                CommunicationService.W_ipAddress = CommunicationService.W_ipAddress2;
                Assert.True(CommunicationService.Download(false));
                Assert.True(CommunicationService.Reset());
                bool back = false;
                for (int i = 0; i < 15 && !back; i++)
                    back = CommunicationService.WaitConnection();
                Assert.True(back);

                ThresholdInformation unit = ProjectDataService.GetDeviceThresholdParameter()[0];
                Assert.Equal("127.0.0.9", unit.ipAddress);
                Assert.Equal("S8VK-X06012-EIP", unit.productsName);
                Assert.Equal("4242", unit.serialNumber);
                Assert.True(ProjectDataService.IsEnableRunningButton);
                Assert.Equal(0, Connect("127.__0.__0.__9"));
                Assert.Equal(1, Connect("127.__0.__0.__2"));
            }
        }

        [Fact]
        public void AnUnsupportedVersionOrNoUnitIsReported()
        {
            using (new StandIn("ip=127.0.0.2,minor=0"))
            {
                ProjectDataService.SelectedDeviceInGroup(0);
                Assert.Equal(2, Connect("127.__0.__0.__2"));
                Assert.Equal(1, Connect("127.__0.__0.__3"));
            }
        }

        [Fact]
        public void AddressesAreChecked()
        {
            Assert.False(ProjectDataService.CheckIPAddress("127.__0.__0.__1"));
            Assert.False(ProjectDataService.CheckIPAddress("224.__0.__0.__1"));
            Assert.False(ProjectDataService.CheckIPAddress("192.168.__1.255"));
            Assert.False(ProjectDataService.CheckIPAddress("192.168.__1.___"));
            Assert.False(ProjectDataService.CheckSubnetmask("255.__0.255.__0"));
            Tool.RegisterUnit(0, "127.0.0.5");
            ProjectDataService.AddDevice();
            ProjectDataService.SelectedDeviceInGroup(1);
            Assert.False(ProjectDataService.DoubleCheckIPAddress("127.__0.__0.__5"));
        }

        [Fact]
        public void ATimedOutWriteFails()
        {
            // No unit answers: the write is tried four times and refused.
            ProjectDataService.SelectedDeviceInGroup(0);
            Assert.Equal(1, Connect("127.__0.__0.__4"));
            CommunicationService.W_ipAddress2 = "127.__0.__0.__8";
            CommunicationService.W_subnet = "255.__0.__0.__0";
            CommunicationService.W_defaultGW = "";
            CommunicationService.W_ipAddress = CommunicationService.W_ipAddress2;
            Assert.False(CommunicationService.Download(false));
        }

        [Fact]
        public void AnAutomaticConnectionExchangeWhoseReceivePortIsTakenFails()
        {
            // Mono's UdpClient lets the port be shared: this socket holds it alone.
            using (var taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                taken.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                taken.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 49201));
                Assert.False(Sockets.SendReceiveUdp(new SendRecvCommand { senddata = new byte[] { 0 } }));
            }
        }
    }
}
