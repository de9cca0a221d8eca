using System.Diagnostics;
using Xunit;

namespace Ppp.Tests
{
    /// <summary>
    /// The agent's IP routing (017 IPRouting, 013 IPRoutingTable) in a network namespace of the
    /// test's own (routes change the kernel's table): the PC side address is on its loopback, the
    /// gateway stand-in serves its networks on the device side address, and once the agent is
    /// connected the route to the gateway's network goes through the device; stopping the service
    /// removes it.
    /// </summary>
    public class PppIPRoutingTests
    {
        private const string Script = @"
ip link set lo up && ip addr add 127.0.77.1/32 dev lo
mono DevicePeers.exe gateway --listen 127.0.77.2:80 --network Port1,192.168.250.1,255.255.255.0 </dev/null >/dev/null 2>&1 & G=$!
mono DirectLineDevice.exe --name 'OMRON USB DirectLine #2' </dev/null >/dev/null 2>&1 & D=$!
for i in $(seq 100); do [ -S ""$DIRECTLINE_DIR/OMRON USB DirectLine #2"" ] && break; sleep 0.2; done
mono-service -l:$ALRANOR_LOCK_DIR/ns.lock -d:$PWD $PWD/Omron.Alranor.Ppp.PppManagementService.exe
for i in $(seq 120); do ip route | grep -q 192.168.250.0/24 && break; sleep 0.25; done
echo ""connected: $(ip route | grep 192.168.250.0/24)""
P=$(cat $ALRANOR_LOCK_DIR/ns.lock); kill $P
for i in $(seq 120); do kill -0 $P 2>/dev/null || break; sleep 0.25; done
echo ""stopped: $(ip route | grep 192.168.250.0/24)""
kill $G $D
";

        [Fact]
        public void RouteToTheGatewaysNetworkGoesThroughTheDeviceWhileConnected()
        {
            using (new PppLab())
            {
                var start = new ProcessStartInfo("unshare", "-n bash -s")
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = PppLab.Bin
                };
                using (Process shell = Process.Start(start))
                {
                    shell.StandardInput.Write(Script);
                    shell.StandardInput.Close();
                    var output = shell.StandardOutput.ReadToEndAsync();
                    Assert.True(shell.WaitForExit(90000), "the namespace run did not end");
                    Assert.Contains("connected: 192.168.250.0/24 via 127.0.77.2 dev lo", output.Result);
                    Assert.Contains("stopped: \n", output.Result);
                }
            }
        }
    }
}
