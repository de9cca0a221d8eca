using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ppp.Tests
{
    /// <summary>
    /// The PPP lab of one test class: its own device list, modem line folder, lock file folder and
    /// service ports, the DirectLine device stand-in and the service run under mono-service from
    /// bin/, as the README starts them.
    /// </summary>
    public sealed class PppLab : IDisposable
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PppLab).Assembly.Location), "../../../bin"));
        public const string DeviceName = "OMRON USB DirectLine #2";
        public const string HardwareKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_0088\1";
        public const string AgentName = "Controller " + HardwareKey;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ppp-tests-" + Guid.NewGuid().ToString("N"));
        private Process device;
        private readonly StringWriter deviceOutput = new StringWriter();

        public PppLab()
        {
            Directory.CreateDirectory(Dir);
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
            }
            Environment.SetEnvironmentVariable("OMRON_DEVICE_LIST", Path.Combine(Dir, "devices.list"));
            Environment.SetEnvironmentVariable("DIRECTLINE_DIR", Path.Combine(Dir, "lines"));
            Environment.SetEnvironmentVariable("ALRANOR_LOCK_DIR", Dir);
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            // Off the README's ports, so a service started by hand does not answer the tests.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\OMRON_UC_Manager\Properties"))
            {
                key.SetValue("TcpPort", 50116);
            }
            Directory.SetCurrentDirectory(Bin);
        }

        public string LockFile
        {
            get { return Path.Combine(Dir, "OMRON_UC_Manager.lock"); }
        }

        public string DeviceOutput
        {
            get { lock (deviceOutput) return deviceOutput.ToString(); }
        }

        /// <summary>
        /// Plugs the device stand-in in and waits for its "ready".
        /// </summary>
        public void Plug()
        {
            device = Process.Start(new ProcessStartInfo("mono", "DirectLineDevice.exe --name \"" + DeviceName + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Bin
            });
            var ready = device.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(20000) && ready.Result == "ready", "the device stand-in did not start");
            Process p = device;
            new Thread(() =>
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    lock (deviceOutput) deviceOutput.WriteLine(line);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Unplugs the device stand-in ("quit" on its input) and waits for it to end.
        /// </summary>
        public void Unplug()
        {
            if (device == null) return;
            device.StandardInput.WriteLine("quit");
            if (!device.WaitForExit(10000)) device.Kill();
            device = null;
        }

        /// <summary>
        /// Makes the device stand-in end the call and stay plugged in ("hangup" on its input).
        /// </summary>
        public void HangUp()
        {
            device.StandardInput.WriteLine("hangup");
        }

        /// <summary>
        /// Ends the device stand-in's process at once (SIGKILL): the device is gone without being
        /// unplugged (still listed present and enabled).
        /// </summary>
        public void KillDevice()
        {
            device.Kill();
            device.WaitForExit();
            device = null;
        }

        public void StartService()
        {
            var start = new ProcessStartInfo("mono-service", string.Format("-l:{0} -d:{1} {2}", LockFile, Bin, Path.Combine(Bin, "Omron.Alranor.Ppp.PppManagementService.exe"))) { UseShellExecute = false };
            using (Process launcher = Process.Start(start))
            {
                Assert.True(launcher.WaitForExit(20000));
            }
        }

        /// <summary>
        /// Stops the service as `kill $(cat lockfile)` does; true when its process has ended.
        /// </summary>
        public bool StopService()
        {
            int pid;
            if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out pid))
            {
                return true;
            }
            kill(pid, 15);
            DateTime end = DateTime.Now.AddSeconds(30);
            while (Directory.Exists("/proc/" + pid) && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            if (Directory.Exists("/proc/" + pid))
            {
                kill(pid, 9);
                return false;
            }
            return true;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int kill(int pid, int signal);

        /// <summary>
        /// Waits until the condition holds (exceptions count as false); false after the timeout.
        /// </summary>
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
                Thread.Sleep(500);
            }
            while (DateTime.Now < end);
            return false;
        }

        /// <summary>
        /// Runs the calls to the service on a thread of their own and gives up waiting for them after
        /// the time given: under Mono an open of a net.tcp channel now and then never returns.
        /// </summary>
        public static void Bounded(int milliseconds, Action calls)
        {
            var task = System.Threading.Tasks.Task.Run(calls);
            if (!task.Wait(milliseconds))
            {
                throw new TimeoutException("the calls to the service did not return");
            }
        }

        public void Dispose()
        {
            StopService();
            Unplug();
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
