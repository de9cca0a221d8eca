using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SystemLibrary.Tests
{
    /// <summary>
    /// Two network namespaces of the tests' own, joined by a veth pair: "pc" (10.250.0.1/24 on
    /// slv0, a second interface left down, a route to 192.168.77.0/24 through 10.250.0.2, and the
    /// gateway stand-in on 127.0.0.1:80) and "dev" (controllers 10.250.0.2 and 10.250.0.3 answering
    /// FINS "network who"). Library jobs run in "pc" through SysLibProbe.
    /// </summary>
    public sealed class Lab : IDisposable
    {
        public static readonly string TestBin = Path.GetDirectoryName(typeof(Lab).Assembly.Location);
        public static readonly string Bin = Path.GetFullPath(Path.Combine(TestBin, "../../../bin"));
        public readonly string Pc, Dev;
        private readonly List<Process> mPeers = new List<Process>();

        public Lab()
        {
            string id = "sl" + Process.GetCurrentProcess().Id;
            Pc = id + "pc";
            Dev = id + "dev";
            try
            {
                Setup();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void Setup()
        {
            Shell("ip netns add " + Pc + " && ip netns add " + Dev
                + " && ip link add slv0 netns " + Pc + " type veth peer name slv1 netns " + Dev
                + " && ip link add sldown netns " + Pc + " type veth peer name sldown1 netns " + Pc
                + " && ip -n " + Pc + " addr add 10.250.0.1/24 dev slv0 && ip -n " + Pc + " link set slv0 up && ip -n " + Pc + " link set lo up"
                + " && ip -n " + Pc + " route add 192.168.77.0/24 via 10.250.0.2"
                + " && ip -n " + Dev + " addr add 10.250.0.2/24 dev slv1 && ip -n " + Dev + " addr add 10.250.0.3/24 dev slv1"
                + " && ip -n " + Dev + " link set slv1 up && ip -n " + Dev + " link set lo up");
            Peer(Dev, "fins 10.250.0.2/255.255.255.0,CJ2M-CPU31,2.1,PLC-A 10.250.0.3/255.255.255.0,NJ501-1300,1.10,PLC-B,00:11:22:33:44:55");
            Peer(Pc, "gateway --listen 127.0.0.1:80 --network Port1,192.168.250.1,255.255.255.0 --network Port2,0.0.0.0,0.0.0.0,UNUSED"
                + " --node Port1,192.168.250.10,NX1P2-9024DT,1.13,Ctrl1,00:00:0A:12:34:56,255.255.255.0,169.254.10.10,9600"
                + " --node Port1,192.168.250.11,CJ2M-CPU31,2.1,Ctrl2,00000A123457,255.255.255.0,169.254.10.11,9600");
        }

        private void Peer(string ns, string arguments)
        {
            Process peer = Start("ip", "netns exec " + ns + " mono \"" + Path.Combine(Bin, "DevicePeers.exe") + "\" " + arguments, null);
            mPeers.Add(peer);
            Task<string> ready = peer.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(15000) && ready.Result == "ready", "device stand-in did not start: " + arguments);
            peer.StandardOutput.ReadToEndAsync();
        }

        /// <summary>Runs SysLibProbe in the "pc" namespace and returns its output lines.</summary>
        public string[] Probe(string arguments)
        {
            return Run("ip", "netns exec " + Pc + " mono \"" + Path.Combine(TestBin, "SysLibProbe.exe") + "\" " + arguments, 60000);
        }

        public static string[] Run(string file, string arguments, int timeout, IDictionary<string, string> environment = null)
        {
            using (Process process = Start(file, arguments, environment))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(timeout))
                {
                    process.Kill();
                    throw new TimeoutException(file + " " + arguments);
                }
                return output.Result.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
            }
        }

        public static Process Start(string file, string arguments, IDictionary<string, string> environment)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                // Programs run from bin/, where the services' settings are.
                WorkingDirectory = Bin,
            };
            if (environment != null)
                foreach (KeyValuePair<string, string> e in environment) info.EnvironmentVariables[e.Key] = e.Value;
            Process process = Process.Start(info);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        private static void Shell(string command)
        {
            using (Process process = Start("sh", "-c \"" + command + "\"", null))
            {
                Assert.True(process.WaitForExit(30000) && process.ExitCode == 0, command);
            }
        }

        public void Dispose()
        {
            foreach (Process peer in mPeers)
            {
                try { peer.Kill(); peer.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
            Shell("ip netns del " + Pc + "; ip netns del " + Dev + "; true");
        }
    }

    [CollectionDefinition("Lab")]
    public class LabCollection : ICollectionFixture<Lab>
    {
    }
}
