using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace Messaging.Tests
{
    /// <summary>
    /// The running Serial service with its device stand-in, as README's Serial section starts them,
    /// in a folder of its own: the device list, COM port link and service lock file there, the
    /// service on a free port; this process works from bin/ as the service's clients do.
    /// </summary>
    public sealed class SerialLab : IDisposable
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(typeof(SerialLab).Assembly.Location, "../../../../bin"));
        const string PropertiesKey = @"SYSTEM\CurrentControlSet\Services\OMRON_USC_Manager\Properties";
        readonly string folder = Path.Combine(Path.GetTempPath(), "omron-messaging-" + Path.GetRandomFileName());
        readonly string directory = Environment.CurrentDirectory;
        Process device;
        public readonly List<string> DeviceLog = new List<string>();

        public SerialLab()
        {
            Directory.CreateDirectory(Path.Combine(folder, "ports"));
            Environment.SetEnvironmentVariable("OMRON_DEVICE_LIST", Path.Combine(folder, "devices.list"));
            Environment.SetEnvironmentVariable("OMRON_COMPORT_DIR", PortFolder);
            Environment.SetEnvironmentVariable("ALRANOR_LOCK_DIR", folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PropertiesKey))
            {
                key.SetValue("TcpPort", port);
                key.Flush();
            }
            Environment.CurrentDirectory = Bin;
            try
            {
                Start("exec mono SerialDevice.exe plug COM9").WaitForExit(30000);
                device = Start("exec mono SerialDevice.exe serve COM9");
                var ready = new ManualResetEvent(false);
                device.OutputDataReceived += (s, e) => { lock (DeviceLog) DeviceLog.Add(e.Data); if (e.Data != null && e.Data.StartsWith("ready")) ready.Set(); };
                device.BeginOutputReadLine();
                if (!ready.WaitOne(30000)) throw new TimeoutException("device stand-in");

                // mono-service goes to the background and writes its process id to the lock file
                Start("LD_PRELOAD=" + Bin + "/libcomport.so mono-service -l:" + LockFile + " -d:. Omron.Alranor.Serial.SerialManagementService.exe").WaitForExit(30000);
                for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { if (DateTime.Now > end) throw new TimeoutException("serial service"); }
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        string LockFile
        {
            get { return Path.Combine(folder, "OMRON_USC_Manager.lock"); }
        }

        public string PortFolder
        {
            get { return Path.Combine(folder, "ports"); }
        }

        static Process Start(string command)
        {
            return Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin });
        }

        public void Dispose()
        {
            if (File.Exists(LockFile))
            {
                Process service = Process.GetProcessById(int.Parse(File.ReadAllText(LockFile).Trim()));
                Start("exec kill " + service.Id).WaitForExit(5000);
                if (!service.WaitForExit(15000)) service.Kill();
            }
            if (device != null)
            {
                device.Kill();
                device.WaitForExit(5000);
            }
            Environment.CurrentDirectory = directory;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PropertiesKey))
            {
                key.DeleteValue("TcpPort", false);
            }
            Directory.Delete(folder, true);
        }
    }
}
