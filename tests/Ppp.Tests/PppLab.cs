using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ppp.Tests
{
    /// <summary>
    /// The PPP lab of one test class (tests/Lab/) on this machine: the DirectLine device stand-in and
    /// the PPP service (OMRON_UC_Manager) on ports of its own.
    /// </summary>
    public sealed class PppLab : ServiceLab
    {
        public const string DeviceName = "OMRON USB DirectLine #2";
        public const string HardwareKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0590&PID_0088\1";
        public const string AgentName = "Controller " + HardwareKey;
        private Process device;

        public PppLab()
            : base(null)
        {
            SetPort("OMRON_UC_Manager", 50116);
        }

        public string Dir
        {
            get { return Folder; }
        }

        public string LockFile
        {
            get { return LockFileOf("OMRON_UC_Manager"); }
        }

        public string DeviceOutput
        {
            get { lock (DeviceLog) return string.Concat(DeviceLog.Select(l => l + "\n")); }
        }

        /// <summary>
        /// Plugs the device stand-in in and waits for its "ready".
        /// </summary>
        public void Plug()
        {
            device = Device("DirectLineDevice.exe", "--name \"" + DeviceName + "\"");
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
        /// Ends the call from the device's side ("hangup" on its input); it stays plugged in.
        /// </summary>
        public void HangUp()
        {
            device.StandardInput.WriteLine("hangup");
        }

        /// <summary>
        /// Kills the device stand-in: it stays listed present and enabled, its line answers no more.
        /// </summary>
        public void Kill()
        {
            device.Kill();
            device.WaitForExit();
            device = null;
        }

        public void StartService()
        {
            StartService("OMRON_UC_Manager", "Omron.Alranor.Ppp.PppManagementService.exe");
        }

        public bool StopService()
        {
            return StopService("OMRON_UC_Manager");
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

        public override void Dispose()
        {
            StopService();
            Unplug();
            base.Dispose();
        }
    }
}
