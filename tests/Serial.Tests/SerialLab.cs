using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Omron.Alranor.Modules.Serial;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Serial.Tests
{
    /// <summary>
    /// The serial lab of one test class: its own device list, COM port links, lock file folder and
    /// service port, the device stand-in and the service run under mono-service from bin/, as the
    /// README starts them.
    /// </summary>
    public sealed class SerialLab : IDisposable
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SerialLab).Assembly.Location), "../../../bin"));
        public const string ServiceExe = "Omron.Alranor.Serial.SerialManagementService.exe";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "serial-tests-" + Guid.NewGuid().ToString("N"));
        private Process device;

        /// <summary>
        /// The service's port (and the next one, its subscriptions') for this test run: the client
        /// reads it once.
        /// </summary>
        private static readonly int Port = FreePorts();

        public SerialLab()
        {
            Directory.CreateDirectory(dir);
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            }
            Environment.SetEnvironmentVariable("OMRON_DEVICE_LIST", Path.Combine(dir, "devices.list"));
            Environment.SetEnvironmentVariable("OMRON_COMPORT_DIR", Path.Combine(dir, "ports"));
            Environment.SetEnvironmentVariable("ALRANOR_LOCK_DIR", dir);
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            // Off the README's port, so a service started by hand does not answer the tests.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\OMRON_USC_Manager\Properties"))
            {
                key.SetValue("TcpPort", Port);
            }
            Directory.SetCurrentDirectory(Bin);
        }

        public string LockFile
        {
            get { return Path.Combine(dir, "OMRON_USC_Manager.lock"); }
        }

        public string SilentFile(string port)
        {
            return Path.Combine(dir, "ports", port + ".silent");
        }

        public static string HardwareKey(string port)
        {
            return @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_00AA\" + port;
        }

        public void Plug(string port)
        {
            Tool("plug " + port);
        }

        public void Unplug(string port)
        {
            Tool("unplug " + port);
        }

        /// <summary>
        /// Starts the device stand-in on the port and waits for its "ready".
        /// </summary>
        public void Serve(string port)
        {
            device = Process.Start(new ProcessStartInfo("mono", "SerialDevice.exe serve " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            var ready = device.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(20000) && ready.Result.StartsWith("ready"), "the device stand-in did not start");
            new Thread(() => device.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts the service under mono-service in the folder given (bin/ by default) and waits
        /// until it answers.
        /// </summary>
        public void StartService(string folder = null)
        {
            var start = new ProcessStartInfo("mono-service", string.Format("-l:{0} -d:{1} {2}", LockFile, folder ?? Bin, Path.Combine(Bin, ServiceExe))) { UseShellExecute = false };
            start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Bin, "libcomport.so");
            using (Process launcher = Process.Start(start))
            {
                Assert.True(launcher.WaitForExit(20000));
            }
            Within(30000, () => { new SerialService().GetError(); return true; });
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
            DateTime end = DateTime.Now.AddSeconds(15);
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
        /// Waits until the condition holds (exceptions count as false) or fails the test.
        /// </summary>
        public static void Within(int milliseconds, Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (Exception) when (DateTime.Now < end)
                {
                }
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            StopService();
            if (device != null && !device.HasExited)
            {
                device.Kill();
            }
        }

        private static int FreePorts()
        {
            while (true)
            {
                var first = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                first.Start();
                int port = ((System.Net.IPEndPoint)first.LocalEndpoint).Port;
                try
                {
                    var second = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port + 1);
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                finally
                {
                    first.Stop();
                }
            }
        }

        private static void Tool(string arguments)
        {
            using (Process tool = Process.Start(new ProcessStartInfo("mono", "SerialDevice.exe " + arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                tool.StandardOutput.ReadToEnd();
                Assert.True(tool.WaitForExit(20000) && tool.ExitCode == 0, "SerialDevice " + arguments);
            }
        }
    }
}
