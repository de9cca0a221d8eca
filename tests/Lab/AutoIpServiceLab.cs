// Test helper: the lab of the AutoIP service (OMRON_EDC_Manager), as 010's autoip-netns.sh sets it
// up: the namespace "autoip" with the adapter aip0, whose veth peer aip0p sits in "autoip-peer"
// holding the peer's address, and the service in "autoip", with the lab's registry and lock folder.
using System.IO;
using System.Linq;

public class AutoIpServiceLab : ServiceLab
{
    public const string ServiceName = "OMRON_EDC_Manager", ServiceExe = "Omron.Alranor.AutoIP.AutoIpWinService.exe";
    private static readonly string Script = Path.GetFullPath(Path.Combine(Bin, "../010_OmronAlranorModulesAutoIP/autoip-netns.sh"));
    public readonly string PeerNs = "autoip-peer";

    /// <summary>The service's own settings (each "name type value") are written before it starts.</summary>
    public AutoIpServiceLab(string peerAddress, params string[] parameters)
        : base("autoip")
    {
        Setup(() =>
        {
            // What a failed run may have left, then the lab (the service's output in a file).
            Shell(Script + " stop");
            if (parameters.Length > 0) Values("omron_edc_manager/parameters", parameters);
            Shell(Script + " start " + peerAddress + " > " + Folder + "/autoip-netns.log 2>&1");
        });
    }

    /// <summary>Writes the values (each "name type value") of a key under the services' key of the lab's registry.</summary>
    protected void Values(string key, params string[] values)
    {
        string folder = Path.Combine(Environment["MONO_REGISTRY_PATH"], "LocalMachine/system/currentcontrolset/services", key);
        Directory.CreateDirectory(folder);
        File.WriteAllLines(Path.Combine(folder, "values.xml"), new[] { "<values>" }
            .Concat(values.Select(v => v.Split(' ')).Select(v => "<value name=\"" + v[0] + "\" type=\"" + v[1] + "\">" + v[2] + "</value>"))
            .Concat(new[] { "</values>" }));
    }

    public override void Dispose()
    {
        Shell(Script + " stop");
        base.Dispose();
    }
}
