// Test helper, compiled into each test project from tests/Lab/: the lab of one test class. It has a
// folder of its own (service lock files, device list, COM port links, DirectLine lines and, with a
// network of its own, the registry), starts device stand-ins and services from bin/ as README
// starts them, and runs programs with its environment. With a network namespace (Ns) they run in
// it; without one they run on this machine, this process shares the lab's environment and works
// from bin/, so the suite's client libraries in the test reach the lab's services.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

public class ServiceLab : IDisposable
{
    public static readonly string TestBin = Path.GetDirectoryName(typeof(ServiceLab).Assembly.Location);
    public static readonly string Bin = Path.GetFullPath(Path.Combine(TestBin, "../../../bin"));
    public readonly string Ns, Folder = TempFolder();
    public readonly Dictionary<string, string> Environment;
    /// <summary>The output of the lab's devices after their "ready" line, a line an item.</summary>
    public readonly List<string> DeviceLog = new List<string>();
    private readonly List<Process> mDevices = new List<Process>();
    private readonly List<string> mServices = new List<string>(), mNetworks = new List<string>();
    private readonly string mDirectory = System.Environment.CurrentDirectory;

    public ServiceLab(string ns)
    {
        Ns = ns;
        string registry = ns == null ? System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") : null;
        Environment = new Dictionary<string, string>
        {
            { "MONO_REGISTRY_PATH", registry ?? Path.Combine(Folder, "registry") },
            { "MONO_IOMAP", "all" },
            { "ALRANOR_LOCK_DIR", Folder },
            { "OMRON_DEVICE_LIST", Path.Combine(Folder, "devices.list") },
            { "OMRON_COMPORT_DIR", Path.Combine(Folder, "ports") },
            { "DIRECTLINE_DIR", Path.Combine(Folder, "directline") },
        };
        if (ns == null)
        {
            foreach (KeyValuePair<string, string> e in Environment) System.Environment.SetEnvironmentVariable(e.Key, e.Value);
            System.Environment.CurrentDirectory = Bin;
        }
    }

    public static string TempFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "omron-tests-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Runs a derived lab's set-up; a lab whose set-up fails is disposed of.</summary>
    protected void Setup(Action setup)
    {
        try
        {
            setup();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>Adds a network namespace with its loopback up, deleted with the lab.</summary>
    protected void Network(string ns)
    {
        mNetworks.Add(ns);
        Shell("ip netns add " + ns + " && ip -n " + ns + " link set lo up");
    }

    /// <summary>
    /// Sets a service's TcpPort in this process's registry, off the README's ports, so a service
    /// started by hand does not answer the tests.
    /// </summary>
    protected static void SetPort(string service, int port)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + service + @"\Properties"))
        {
            key.SetValue("TcpPort", port);
        }
    }

    /// <summary>Starts a device stand-in of bin/ in the namespace given (the lab's by default), waits for its "ready" line and logs the rest of its output.</summary>
    public Process Device(string exe, string arguments, string ns = null)
    {
        ns = ns ?? Ns;
        string command = "\"" + Path.Combine(Bin, exe) + "\" " + arguments;
        Process device = ns == null ? Start("mono", command, Environment) : Start("ip", "netns exec " + ns + " mono " + command, Environment);
        mDevices.Add(device);
        Task<string> ready = device.StandardOutput.ReadLineAsync();
        Assert.True(ready.Wait(20000) && ready.Result != null && ready.Result.StartsWith("ready"), exe + " " + arguments + " did not start");
        new Thread(() =>
        {
            string line;
            while ((line = device.StandardOutput.ReadLine()) != null)
            {
                lock (DeviceLog) DeviceLog.Add(line);
            }
        }) { IsBackground = true }.Start();
        return device;
    }

    protected string LockFileOf(string service)
    {
        return Path.Combine(Folder, service + ".lock");
    }

    /// <summary>
    /// Starts a service exe of bin/ under mono-service in the lab's network, run in folder (bin/
    /// by default), with a library of bin/ LD_PRELOADed when given; its lock file is the lab's
    /// SERVICE.lock, its output goes to SERVICE.lock.log.
    /// </summary>
    public void StartService(string service, string exe, string preload = null, string folder = null)
    {
        string lockFile = LockFileOf(service);
        if (!mServices.Contains(service)) mServices.Add(service);
        // mono-service leaves the service running in the background, its output in a file.
        Shell((Ns == null ? "" : "ip netns exec " + Ns + " ") + "env" + (preload == null ? "" : " LD_PRELOAD=" + Path.Combine(Bin, preload))
            + " mono-service -l:" + lockFile + " -d:" + (folder ?? Bin) + " " + Path.Combine(Bin, exe) + " > " + lockFile + ".log 2>&1");
        Assert.True(Within(10000, () => File.Exists(lockFile)), exe + " did not start");
    }

    /// <summary>
    /// Stops the service as `kill $(cat lockfile)` does; true when its process has ended within
    /// 30 s, else it is killed.
    /// </summary>
    public bool StopService(string service)
    {
        int pid;
        if (!File.Exists(LockFileOf(service)) || !int.TryParse(File.ReadAllText(LockFileOf(service)).Trim(), out pid))
        {
            return true;
        }
        kill(pid, 15);
        if (Within(30000, () => !Directory.Exists("/proc/" + pid)))
        {
            return true;
        }
        kill(pid, 9);
        return false;
    }

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int kill(int pid, int signal);

    /// <summary>Runs the test project's probe (its bin/*Probe.exe) in the lab's network, under xvfb-run when asked.</summary>
    public string[] Probe(string arguments, bool xvfb = false)
    {
        string probe = Directory.GetFiles(TestBin, "*Probe.exe").Single();
        return Run("ip", "netns exec " + Ns + (xvfb ? " xvfb-run -a" : "") + " mono \"" + probe + "\" " + arguments, 90000, Environment);
    }

    /// <summary>Runs the probe until a line of its output starts with start, up to 60 s.</summary>
    public void WaitFor(string arguments, string start)
    {
        Stopwatch watch = Stopwatch.StartNew();
        string[] lines;
        while (!(lines = Probe(arguments)).Any(l => l.StartsWith(start)))
        {
            Assert.True(watch.ElapsedMilliseconds < 60000, string.Join("\n", lines));
            Thread.Sleep(500);
        }
    }

    /// <summary>Runs a shell command with the lab's environment; it must succeed. Its output lines.</summary>
    public string[] Shell(string command, int timeout = 30000)
    {
        using (Process process = Start("sh", "-c \"" + command + "\"", Environment))
        {
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            Assert.True(process.WaitForExit(timeout) && process.ExitCode == 0, command);
            return Lines(output.Result);
        }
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
            return Lines(output.Result);
        }
    }

    private static string[] Lines(string output)
    {
        return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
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

    /// <summary>Waits until the condition holds (exceptions count as false); false after the timeout.</summary>
    public static bool Within(int milliseconds, Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        do
        {
            try
            {
                if (condition()) return true;
            }
            catch (Exception)
            {
            }
            Thread.Sleep(200);
        }
        while (DateTime.Now < end);
        return false;
    }

    public virtual void Dispose()
    {
        foreach (string service in mServices)
        {
            StopService(service);
        }
        foreach (Process device in mDevices)
        {
            try { device.Kill(); device.WaitForExit(5000); } catch (Exception) { }
        }
        foreach (string ns in mNetworks)
        {
            Run("ip", "netns del " + ns, 30000);
        }
        if (Ns == null) System.Environment.CurrentDirectory = mDirectory;
        try { Directory.Delete(Folder, true); } catch (Exception) { }
    }
}
