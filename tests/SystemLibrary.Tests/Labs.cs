using System.Diagnostics;

namespace SystemLibrary.Tests
{
    /// <summary>
    /// The serial service with a serial coupler (NX-CSG320, serial number 1234ABCD) on COM3, in a
    /// network namespace of the tests' own (tests/Lab/); library jobs run in it through SysLibProbe.
    /// </summary>
    public sealed class SerialLab : SerialServiceLab
    {
        public SerialLab()
            : base("sl" + Process.GetCurrentProcess().Id + "ser")
        {
            Setup(() =>
            {
                Network(Ns);
                Plug("COM3", "NX-CSG320 1234ABCD");
                Serve("COM3");
                StartService();
                WaitFor("networks Serial.Coupler", "network ");
            });
        }
    }

    /// <summary>
    /// The AutoIP service managing the adapter aip0, whose veth peer has a controller (NX1P2-1040DT
    /// "DirectPLC", 169.254.20.30/16) answering FINS "network who".
    /// </summary>
    public sealed class AutoIpLab : AutoIpServiceLab
    {
        public AutoIpLab()
            : base("169.254.20.30")
        {
            Setup(() =>
            {
                Device("DevicePeers.exe", "fins 169.254.20.30/255.255.0.0,NX1P2-1040DT,1.16,DirectPLC", PeerNs);
                WaitFor("networks DirectEthernet", "network aip0|169.254.");
            });
        }
    }

    /// <summary>
    /// The PPP service with a USB DirectLine device whose link is 127.0.77.1 (PC) to 127.0.77.2,
    /// where a controller (NJ501-1300 "USBGW") answers FINS "network who" on UDP 2224 and serves
    /// its gateway files on port 80.
    /// </summary>
    public sealed class UsbLab : ServiceLab
    {
        public UsbLab()
            : base("sl" + Process.GetCurrentProcess().Id + "usb")
        {
            Setup(() =>
            {
                Network(Ns);
                Device("DirectLineDevice.exe", "--name \"OMRON USB DirectLine #2\"");
                Device("DevicePeers.exe", "fins --port 2224 127.0.77.2/255.255.255.255,NJ501-1300,1.10,USBGW");
                Device("DevicePeers.exe", "gateway --listen 127.0.77.2:80 --network Port1,192.168.250.1,255.255.255.0"
                    + " --node Port1,192.168.250.10,NX1P2-9024DT,1.13,Ctrl1,00:00:0A:12:34:56,255.255.255.0,169.254.10.10,9600");
                StartService("OMRON_UC_Manager", "Omron.Alranor.Ppp.PppManagementService.exe");
                WaitFor("networks Usb.All", "network ");
            });
        }
    }
}
