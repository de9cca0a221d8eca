// Test helper: a network namespace with the adapter aip0, whose veth peer sits in a second
// namespace holding PeerAddress, a registry and lock folder of its own, and the AutoIP service
// running in the first namespace under mono-service with quick probe timings and a 3 s link-down
// moratorium. The adapter's last
// address is the peer's, so the first address the agent tries is taken.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

public sealed class AutoIpLab : IDisposable
{
    public const string PeerAddress = "169.254.77.77";

    public static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AutoIpLab).Assembly.Location), "../../../bin"));
    public static readonly string TestBin = Path.GetDirectoryName(typeof(AutoIpLab).Assembly.Location);

    public readonly string Ns = "aip" + Process.GetCurrentProcess().Id;
    public readonly string PeerNs = "aipp" + Process.GetCurrentProcess().Id;
    private readonly string mFolder = Path.Combine(Path.GetTempPath(), "autoip-tests-" + Process.GetCurrentProcess().Id);

    public AutoIpLab()
    {
        Directory.CreateDirectory(mFolder);
        string services = Path.Combine(mFolder, "registry/LocalMachine/system/currentcontrolset/services");
        SetSystemAutoconfiguration(false);
        Values(services + "/omron_edc_manager/parameters", "Interval int 200", "NicDetectionInterval int 500", "ProbeWait int 100",
            "ProbeMin int 200", "ProbeMax int 300", "AnnounceWait int 300", "LinkDownMoratrium int 3000", "AutoIPEnabled int 1", "IsCheckApipa int 1");
        Values(services + "/omron_edc_manager/parameters/interfaces/aip0", "Id string aip0", "Active int 1", "LastIPAddress string " + PeerAddress);
        Shell("ip netns add " + Ns + " && ip netns add " + PeerNs
            + " && ip -n " + Ns + " link set lo up && ip -n " + Ns + " addr add 192.0.2.1/32 dev lo");
        AddAdapter();
        StartService();
    }

    /// <summary>
    /// Plugs the adapter aip0 (a veth pair) in, its peer holding PeerAddress.
    /// </summary>
    public void AddAdapter()
    {
        Shell("ip link add aip0 netns " + Ns + " type veth peer name aip0p netns " + PeerNs
            + " && ip -n " + PeerNs + " addr add " + PeerAddress + "/16 dev aip0p && ip -n " + PeerNs + " link set aip0p up"
            + " && ip -n " + Ns + " link set aip0 up");
    }

    /// <summary>
    /// The system's own link-local autoconfiguration flag, which the service checks at its start.
    /// </summary>
    public void SetSystemAutoconfiguration(bool enabled)
    {
        Values(Path.Combine(mFolder, "registry/LocalMachine/system/currentcontrolset/services/tcpip/parameters"), "IPAutoconfigurationEnabled int " + (enabled ? 1 : 0));
    }

    public string LockFile
    {
        get { return Path.Combine(mFolder, "OMRON_EDC_Manager.lock"); }
    }

    public void StartService()
    {
        Run("ip", "netns exec " + Ns + " mono-service -l:" + LockFile + " -d:" + Bin + " " + Path.Combine(Bin, "Omron.Alranor.AutoIP.AutoIpWinService.exe"), 30000);
        for (int i = 0; i < 60 && Probe("info").Any(l => l.StartsWith("error AutoIpServiceException NotRunning")); i++)
        {
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Stops the service as mono-service does on SIGTERM (OnStop), and waits until it has ended.
    /// </summary>
    public void StopService()
    {
        string pid = File.Exists(LockFile) ? File.ReadAllText(LockFile).Trim() : "";
        if (pid != "")
        {
            Shell("kill " + pid);
            for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Runs the probe (or, with xvfb, under xvfb-run) in the service's namespace.
    /// </summary>
    public string[] Probe(string arguments, bool xvfb = false)
    {
        return Run("ip", "netns exec " + Ns + (xvfb ? " xvfb-run -a" : "") + " mono " + Path.Combine(TestBin, "AutoIpProbe.exe") + " " + arguments, 90000);
    }

    /// <summary>
    /// The agent's line of "info" (id state address mask error active) once it matches, else the last one.
    /// </summary>
    public string[] WaitInfo(Func<string[], bool> until, int timeout = 30000)
    {
        string[] fields = null;
        for (DateTime end = DateTime.UtcNow.AddMilliseconds(timeout); DateTime.UtcNow < end; Thread.Sleep(300))
        {
            fields = Probe("info").FirstOrDefault(l => l.StartsWith("aip0 "))?.Split(' ');
            if (fields != null && until(fields))
            {
                break;
            }
        }
        return fields;
    }

    public string[] AdapterAddresses()
    {
        return Run("ip", "-n " + Ns + " -4 -o addr show dev aip0", 10000).Select(l => l.Split(new[] { " inet " }, StringSplitOptions.None)[1].Split('/')[0]).ToArray();
    }

    public string[] Run(string file, string arguments, int timeout)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(mFolder, "registry");
        info.EnvironmentVariables["ALRANOR_LOCK_DIR"] = mFolder;
        info.EnvironmentVariables["MONO_PATH"] = Bin;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(info))
        {
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(timeout))
            {
                process.Kill();
            }
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
        }
    }

    public string ReadValues(string key)
    {
        return File.ReadAllText(Path.Combine(mFolder, "registry/LocalMachine/system/currentcontrolset/services/omron_edc_manager", key, "values.xml"));
    }

    public void Shell(string command)
    {
        Run("sh", "-c \"" + command + "\"", 30000);
    }

    public void Dispose()
    {
        StopService();
        Shell("ip netns del " + Ns + "; ip netns del " + PeerNs + "; true");
        Directory.Delete(mFolder, true);
    }

    private static void Values(string folder, params string[] values)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllLines(Path.Combine(folder, "values.xml"), new[] { "<values>" }
            .Concat(values.Select(v => v.Split(' ')).Select(v => "<value name=\"" + v[0] + "\" type=\"" + v[1] + "\">" + v[2] + "</value>"))
            .Concat(new[] { "</values>" }));
    }
}
