using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SystemLibrary.Tests
{
    /// <summary>
    /// A network namespace of the tests' own running one of the suite's services under mono-service
    /// (so its ports and lock file are the test's), with a registry, device list and port folder
    /// of its own. Library jobs run in it through SysLibProbe, from bin/.
    /// </summary>
    public abstract class ServiceLab : IDisposable
    {
        public readonly string Ns, Folder;
        public readonly Dictionary<string, string> Environment;
        private readonly List<Process> mDevices = new List<Process>();
        private readonly List<string> mLocks = new List<string>();

        protected ServiceLab(string name)
        {
            Ns = "sl" + Process.GetCurrentProcess().Id + name;
            Folder = Path.Combine(Path.GetTempPath(), Ns);
            Directory.CreateDirectory(Folder);
            Environment = new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", Path.Combine(Folder, "registry") },
                { "MONO_IOMAP", "all" },
                { "ALRANOR_LOCK_DIR", Folder },
                { "OMRON_DEVICE_LIST", Path.Combine(Folder, "devices.list") },
                { "OMRON_COMPORT_DIR", Path.Combine(Folder, "ports") },
                { "DIRECTLINE_DIR", Path.Combine(Folder, "directline") },
            };
            try
            {
                Shell("ip netns add " + Ns + " && ip -n " + Ns + " link set lo up");
                Setup();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        protected abstract void Setup();

        /// <summary>
        /// Runs SysLibProbe in the namespace. A service's client now and then hangs in its first
        /// call (seen with the serial service under Mono), so a run that hangs is tried once more.
        /// </summary>
        public string[] Probe(string arguments)
        {
            string command = "netns exec " + Ns + " mono \"" + Path.Combine(Lab.TestBin, "SysLibProbe.exe") + "\" " + arguments;
            try
            {
                return Lab.Run("ip", command, 20000, Environment);
            }
            catch (TimeoutException)
            {
                return Lab.Run("ip", command, 30000, Environment);
            }
        }

        /// <summary>Starts a device stand-in in the namespace and waits for its "ready" line.</summary>
        protected void Device(string ns, string exe, string arguments)
        {
            Process device = Lab.Start("ip", "netns exec " + ns + " mono \"" + Path.Combine(Lab.Bin, exe) + "\" " + arguments, Environment);
            mDevices.Add(device);
            Task<string> ready = device.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(15000) && ready.Result.StartsWith("ready"), exe + " " + arguments + " did not start");
            device.StandardOutput.ReadToEndAsync();
        }

        /// <summary>Starts a service exe of bin/ under mono-service in the namespace.</summary>
        protected void Service(string name, string exe, string preload)
        {
            string lockFile = Path.Combine(Folder, name + ".lock");
            mLocks.Add(lockFile);
            // mono-service leaves its service running in the background; its output goes to a file.
            using (Process start = Lab.Start("sh", "-c \"ip netns exec " + Ns + " env" + (preload == null ? "" : " LD_PRELOAD=" + Path.Combine(Lab.Bin, preload))
                + " mono-service -l:" + lockFile + " -d:" + Lab.Bin + " " + Path.Combine(Lab.Bin, exe) + " > " + lockFile + ".log 2>&1\"", Environment))
            {
                Assert.True(start.WaitForExit(30000), exe);
            }
            for (int i = 0; i < 100 && !File.Exists(lockFile); i++) Thread.Sleep(100);
            Assert.True(File.Exists(lockFile), exe + " did not start");
        }

        /// <summary>Runs the probe until a line of its output starts with start, up to 30 s.</summary>
        protected void WaitFor(string arguments, string start)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string[] lines;
            while (!(lines = Probe(arguments)).Any(l => l.StartsWith(start)))
            {
                Assert.True(watch.ElapsedMilliseconds < 60000, string.Join("\n", lines));
                Thread.Sleep(500);
            }
        }

        protected static void Shell(string command)
        {
            using (Process process = Lab.Start("sh", "-c \"" + command + "\"", null))
            {
                Assert.True(process.WaitForExit(30000) && process.ExitCode == 0, command);
            }
        }

        public void Dispose()
        {
            foreach (string lockFile in mLocks.Where(File.Exists))
            {
                int pid;
                if (int.TryParse(File.ReadAllText(lockFile).Trim(), out pid))
                {
                    try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { } catch (InvalidOperationException) { }
                }
            }
            foreach (Process device in mDevices)
            {
                try { device.Kill(); device.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
            Shell("ip netns del " + Ns + " 2>/dev/null; ip netns del " + Ns + "p 2>/dev/null; true");
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>The serial service with a serial coupler (NX-CSG320, serial number 1234ABCD) on COM3.</summary>
    public sealed class SerialLab : ServiceLab
    {
        public SerialLab() : base("ser") { }

        protected override void Setup()
        {
            Assert.Contains("plugged", Lab.Run("mono", "\"" + Path.Combine(Lab.Bin, "SerialDevice.exe") + "\" plug COM3 NX-CSG320 1234ABCD", 30000, Environment).Last());
            Device(Ns, "SerialDevice.exe", "serve COM3");
            Service("OMRON_USC_Manager", "Omron.Alranor.Serial.SerialManagementService.exe", "libcomport.so");
            WaitFor("networks Serial.Coupler", "network ");
        }
    }

    /// <summary>
    /// The AutoIP service managing the adapter aip0, whose veth peer sits in a second namespace
    /// with a controller (NX1P2-1040DT "DirectPLC", 169.254.20.30/16) answering FINS "network who".
    /// </summary>
    public sealed class AutoIpLab : ServiceLab
    {
        public AutoIpLab() : base("aip") { }

        protected override void Setup()
        {
            string peer = Ns + "p";
            Shell("ip netns add " + peer + " && ip link add aip0 netns " + Ns + " type veth peer name aip0p netns " + peer
                + " && ip -n " + peer + " link set lo up && ip -n " + peer + " addr add 169.254.20.30/16 dev aip0p && ip -n " + peer + " link set aip0p up"
                + " && ip -n " + Ns + " link set aip0 up");
            // The AutoIP service's settings in Mono's file registry: no link-local autoconfiguration
            // of the system's own, and aip0 as an active AutoIP adapter.
            string services = Path.Combine(Environment["MONO_REGISTRY_PATH"], "LocalMachine/system/currentcontrolset/services");
            Values(Path.Combine(services, "tcpip/parameters"), "<value name=\"IPAutoconfigurationEnabled\" type=\"int\">0</value>");
            Values(Path.Combine(services, "omron_edc_manager/parameters/interfaces/aip0"), "<value name=\"Id\" type=\"string\">aip0</value>"
                + "<value name=\"Active\" type=\"int\">1</value><value name=\"LastIPAddress\" type=\"string\">0.0.0.0</value>");
            Device(peer, "DevicePeers.exe", "fins 169.254.20.30/255.255.0.0,NX1P2-1040DT,1.16,DirectPLC");
            Service("OMRON_EDC_Manager", "Omron.Alranor.AutoIP.AutoIpWinService.exe", null);
            WaitFor("networks DirectEthernet", "network aip0|169.254.");
        }

        private static void Values(string folder, string values)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>" + values + "</values>");
        }
    }

    /// <summary>
    /// The PPP service with a USB DirectLine device whose link is 127.0.77.1 (PC) to 127.0.77.2,
    /// where a controller (NJ501-1300 "USBGW") answers FINS "network who" on UDP 2224 and serves
    /// its gateway files on port 80.
    /// </summary>
    public sealed class UsbLab : ServiceLab
    {
        public UsbLab() : base("usb") { }

        protected override void Setup()
        {
            Device(Ns, "DirectLineDevice.exe", "--name \"OMRON USB DirectLine #2\"");
            Device(Ns, "DevicePeers.exe", "fins --port 2224 127.0.77.2/255.255.255.255,NJ501-1300,1.10,USBGW");
            Device(Ns, "DevicePeers.exe", "gateway --listen 127.0.77.2:80 --network Port1,192.168.250.1,255.255.255.0"
                + " --node Port1,192.168.250.10,NX1P2-9024DT,1.13,Ctrl1,00:00:0A:12:34:56,255.255.255.0,169.254.10.10,9600");
            Service("OMRON_UC_Manager", "Omron.Alranor.Ppp.PppManagementService.exe", null);
            WaitFor("networks Usb.All", "network ");
        }
    }
}
