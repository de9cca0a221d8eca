// Test helper: the AutoIP service lab (tests/Lab/) with quick probe timings and a 3 s link-down
// moratorium, the peer holding PeerAddress.
using System;
using System.IO;
using System.Linq;
using System.Threading;

public sealed class AutoIpLab : AutoIpServiceLab
{
    public const string PeerAddress = "169.254.77.77";

    public AutoIpLab()
        : base(PeerAddress, "Interval int 200", "NicDetectionInterval int 500", "ProbeWait int 100", "ProbeMin int 200", "ProbeMax int 300",
            "AnnounceWait int 300", "LinkDownMoratrium int 3000", "AutoIPEnabled int 1", "IsCheckApipa int 1")
    {
        // The probe finds the AutoIP assemblies in the root bin/.
        Environment["MONO_PATH"] = Bin;
        Setup(WaitRunning);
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
        Values("tcpip/parameters", "IPAutoconfigurationEnabled int " + (enabled ? 1 : 0));
    }

    public string LockFile
    {
        get { return LockFileOf(ServiceName); }
    }

    public void StartService()
    {
        StartService(ServiceName, ServiceExe);
        WaitRunning();
    }

    private void WaitRunning()
    {
        Within(30000, () => !Probe("info").Any(l => l.StartsWith("error AutoIpServiceException NotRunning")));
    }

    public void StopService()
    {
        StopService(ServiceName);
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

    public string ReadValues(string key)
    {
        return File.ReadAllText(Path.Combine(Environment["MONO_REGISTRY_PATH"], "LocalMachine/system/currentcontrolset/services/omron_edc_manager", key, "values.xml"));
    }
}
