using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Power_Supply_Monitoring_Tool.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Psmt.Tests
{
    /// <summary>Runs bin/PowerSupplyStandIn.exe with the given units (each "ip=127.0.0.x,...").</summary>
    sealed class StandIn : IDisposable
    {
        Process _process;

        public StandIn(params string[] units)
        {
            string arguments = "\"" + Path.Combine(ServiceLab.Bin, "PowerSupplyStandIn.exe") + "\"";
            foreach (string unit in units)
                arguments += " --unit " + unit;
            _process = Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Reading one line asynchronously lets the wait give up after 20 s instead of
            // blocking.
            Task<string> ready = _process.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(20000), "the stand-in did not start");
            Assert.Equal("ready", ready.Result);
        }

        /// <summary>Changes a unit's values ("temp=800,current=900").</summary>
        public void Set(string ip, string values)
        {
            _process.StandardInput.WriteLine(ip + " " + values);
            _process.StandardInput.Flush();
            System.Threading.Thread.Sleep(200);
        }

        public void Dispose()
        {
            if (_process == null)
                return;
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.WaitForExit(5000);
            _process.Dispose();
            _process = null;
        }
    }

    /// <summary>The tool's start: the project services are made once (App), then New.</summary>
    static class Tool
    {
        /// <summary>
        /// ProjectDataService is constructed once per process; later projects only reinitialise it.
        /// </summary>
        static bool _started;

        public static void NewProject()
        {
            if (!_started)
            {
                new ProjectDataService("");
                _started = true;
            }
            ProjectDataService.Initialize();
            ProjectDataService.ProjectValiableClear();
        }

        /// <summary>Registers a unit in slot n of group 1 with its address, as the wizard's
        /// download does (CommunicationService.Download), without writing to a unit.</summary>
        public static void RegisterUnit(int slot, string ip)
        {
            // A slot above 0 needs a new device first, so units must be registered in slot order
            // starting at 0.
            if (slot > 0)
                ProjectDataService.AddDevice();
            ProjectDataService.SelectedDeviceInGroup(slot);
            ProjectDataService.SetDeviceBasicSettingData(new BasicSettingInformation
            {
                deviceCode = (int)DeviceCode.CODE_S8VK_X244A_EIP,
                serialNumber = "1001",
                macAddress = "",
                ipAddress = ip,
                subnetmask = "255.255.255.0",
                defaultGateway = "",
                connectType = ConnectType.FixedIPAddress,
            });
        }
    }
}
