using System.Diagnostics;
using Xunit;

namespace SystemLibrary.Tests
{
    /// <summary>
    /// Two network namespaces of the tests' own, joined by a veth pair: "pc" (10.250.0.1/24 on
    /// slv0, a second interface left down, a route to 192.168.77.0/24 through 10.250.0.2, and the
    /// gateway stand-in on 127.0.0.1:80) and "dev" (controllers 10.250.0.2 and 10.250.0.3 answering
    /// FINS "network who"), in the lab of tests/Lab/. Library jobs run in "pc" through SysLibProbe.
    /// </summary>
    public sealed class Lab : ServiceLab
    {
        public readonly string Pc, Dev;

        public Lab()
            : base("sl" + Process.GetCurrentProcess().Id + "pc")
        {
            Pc = Ns;
            Dev = "sl" + Process.GetCurrentProcess().Id + "dev";
            Setup(() =>
            {
                Network(Pc);
                Network(Dev);
                Shell("ip link add slv0 netns " + Pc + " type veth peer name slv1 netns " + Dev
                    + " && ip link add sldown netns " + Pc + " type veth peer name sldown1 netns " + Pc
                    + " && ip -n " + Pc + " addr add 10.250.0.1/24 dev slv0 && ip -n " + Pc + " link set slv0 up"
                    + " && ip -n " + Pc + " route add 192.168.77.0/24 via 10.250.0.2"
                    + " && ip -n " + Dev + " addr add 10.250.0.2/24 dev slv1 && ip -n " + Dev + " addr add 10.250.0.3/24 dev slv1"
                    + " && ip -n " + Dev + " link set slv1 up");
                Device("DevicePeers.exe", "fins 10.250.0.2/255.255.255.0,CJ2M-CPU31,2.1,PLC-A 10.250.0.3/255.255.255.0,NJ501-1300,1.10,PLC-B,00:11:22:33:44:55", Dev);
                Device("DevicePeers.exe", "gateway --listen 127.0.0.1:80 --network Port1,192.168.250.1,255.255.255.0 --network Port2,0.0.0.0,0.0.0.0,UNUSED"
                    + " --node Port1,192.168.250.10,NX1P2-9024DT,1.13,Ctrl1,00:00:0A:12:34:56,255.255.255.0,169.254.10.10,9600"
                    + " --node Port1,192.168.250.11,CJ2M-CPU31,2.1,Ctrl2,00000A123457,255.255.255.0,169.254.10.11,9600");
            });
        }
    }

    [CollectionDefinition("Lab")]
    public class LabCollection : ICollectionFixture<Lab>
    {
    }
}
