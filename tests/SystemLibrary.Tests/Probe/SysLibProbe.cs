using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Omron.Alranor.Modules.SystemLibrary;

namespace SysLibProbe
{
    /// <summary>
    /// SysLibProbe [--gateway IP] JOB TYPE [TIMEOUT [QUERY|NAME]]; JOB is types, networks, all,
    /// (or: SysLibProbe monitor TYPE [SCREENSHOT.png]: browses TYPE in the monitor's window)
    /// discover, start, abort, activate, inactivate or refresh. Prints one line per result.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The services' clients leave channels behind whose finalizers hold a process for up to
            // a minute at its exit, so the probe ends itself once its output is out.
            int code = Run(args);
            Console.Out.Flush();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            return code;
        }

        static int Run(string[] args)
        {
            try
            {
                if (args[0] == "monitor") return Monitor.Run(args[1], args.Length > 2 ? args[2] : null);
                int i = 0;
                INetworkBrowser browser = args[0] == "--gateway" ? new NetworkBrowser(IPAddress.Parse(args[(i += 2) - 1])) : new NetworkBrowser();
                string job = args[i], type = args.Length > i + 1 ? args[i + 1] : null;
                long timeout = args.Length > i + 2 ? long.Parse(args[i + 2]) : 1000;
                string extra = args.Length > i + 3 ? args[i + 3] : null;
                if (job == "types")
                {
                    foreach (string t in browser.GetNetworkTypes()) Console.WriteLine(t);
                    return 0;
                }
                foreach (INetwork network in browser.GetNetworks(type, job == "all" || job == "activate" || job == "inactivate" || job == "refresh"))
                {
                    Console.WriteLine("network {0}|{1}|{2}|{3}|{4}", network.Name, network.InterfaceAddress, network.InterfaceSubnet, network.Status, network.Active);
                    if (job == "discover" && network.Status == NetworkStatus.Connected)
                    {
                        foreach (INode node in extra == null ? network.DiscoverNodes(timeout) : network.DiscoverNodes(timeout, extra)) Print("node", node);
                    }
                    else if ((job == "start" || job == "abort") && network.Status == NetworkStatus.Connected)
                    {
                        ManualResetEvent finished = new ManualResetEvent(false);
                        network.NodeFound += (s, e) => Print("found " + e.AsyncState, e.Node);
                        network.DiscoveryFinished += (s, e) => { Console.WriteLine("finished {0} {1}{2}", e.AsyncState, e.Result, e.Error == null ? "" : " " + e.Error.Message); finished.Set(); };
                        Stopwatch watch = Stopwatch.StartNew();
                        IDiscoveryAsyncResult result = extra == null ? network.StartDiscovery(network.Name, timeout) : network.StartDiscovery(network.Name, timeout, extra);
                        if (job == "abort")
                        {
                            Thread.Sleep(300);
                            result.Abort();
                        }
                        if (!finished.WaitOne((int)timeout + 5000)) Console.WriteLine("no DiscoveryFinished");
                        Console.WriteLine("elapsed {0}", watch.ElapsedMilliseconds);
                    }
                    else if (job == "activate" || job == "inactivate" || job == "refresh")
                    {
                        if (extra != null && extra != network.Name) continue;
                        if (job == "activate") network.Activate();
                        else if (job == "inactivate") network.Inactivate();
                        else network.Refresh();
                        Console.WriteLine("after {0}|{1}|{2}|{3}|{4}", network.Name, network.InterfaceAddress, network.InterfaceSubnet, network.Status, network.Active);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error {0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
        }

        static void Print(string what, INode node)
        {
            Console.WriteLine("{0} {1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", what, node.Address, node.SubnetMask, node.LinkLocalAddress,
                node.PhysicalAddress, node.Model, node.Version, node.Name, node.Port, Serial(node));
        }

        static string Serial(INode node)
        {
            try { return node.SerialNumber; } catch (NotSupportedException) { return ""; }
        }
    }
}
