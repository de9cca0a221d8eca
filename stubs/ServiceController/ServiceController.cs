// Stand-in for System.ServiceProcess.ServiceController, whose Mono version throws
// NotImplementedException. Compiled into each client assembly off Windows (it shadows the
// imported type, hence NoWarn CS0436), it controls the suite's services as they run here, under
// mono-service:
//   service name / display name                            exe in bin/ (started with mono-service)
//   OMRON_USC_Manager                                      Omron.Alranor.Serial.SerialManagementService.exe
//   OMRON_UC_Manager                                       Omron.Alranor.Ppp.PppManagementService.exe
//   OMRON_EDC_Manager, OMRON Ethernet Direct Connection Manager  Omron.Alranor.AutoIP.AutoIpWinService.exe
// A service is Stopped unless its lock file ($ALRANOR_LOCK_DIR, default /tmp, /<service name>.lock,
// mono-service's -l: option) names a live mono-service process of its exe. That process is
// StartPending until it catches SIGTERM (mono-service sets its handler once OnStart has returned),
// Running after. Any other service is reported Stopped. Start launches mono-service for the exe and
// waits until it is Running; Stop sends SIGTERM to it (mono-service then stops the service).
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    internal class ServiceController : IDisposable
    {
        // { service name, display name, exe }
        private static readonly string[][] Services =
        {
            new[] { "OMRON_USC_Manager", null, "Omron.Alranor.Serial.SerialManagementService.exe" },
            new[] { "OMRON_UC_Manager", null, "Omron.Alranor.Ppp.PppManagementService.exe" },
            new[] { "OMRON_EDC_Manager", "OMRON Ethernet Direct Connection Manager", "Omron.Alranor.AutoIP.AutoIpWinService.exe" },
        };

        private readonly string mName;
        private readonly string mExe;
        private readonly string mLockFile;

        public ServiceController(string name)
            : this(name, ".")
        {
        }

        public ServiceController(string name, string machineName)
        {
            mName = name;
            foreach (string[] service in Services)
            {
                if (string.Equals(name, service[0], StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, service[1], StringComparison.OrdinalIgnoreCase))
                {
                    string bin = Path.GetDirectoryName(typeof(ServiceController).Assembly.Location);
                    string locks = Environment.GetEnvironmentVariable("ALRANOR_LOCK_DIR");
                    mExe = Path.Combine(bin, service[2]);
                    mLockFile = Path.Combine(string.IsNullOrEmpty(locks) ? "/tmp" : locks, service[0] + ".lock");
                }
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string status = GetProcessStatus();
                if (status == null)
                {
                    return ServiceControllerStatus.Stopped;
                }
                // SigCgt: the mask of the signals the process catches; SIGTERM (15) is bit 14.
                string mask = status.Substring(status.IndexOf("SigCgt:") + 7).Trim().Split('\n')[0];
                bool termCaught = (Convert.ToUInt64(mask, 16) & (1UL << 14)) != 0;
                return termCaught ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
            }
        }

        public void Start()
        {
            if (mExe == null || !File.Exists(mExe))
            {
                throw new InvalidOperationException("Cannot start service " + mName + ": it is not installed.");
            }
            if (Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("An instance of the service " + mName + " is already running.");
            }
            string args = string.Format("-l:\"{0}\" -d:\"{1}\" \"{2}\"", mLockFile, Path.GetDirectoryName(mExe), mExe);
            using (Process process = Process.Start(new ProcessStartInfo("mono-service", args) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            try
            {
                WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
            }
            catch (TimeoutException ex)
            {
                throw new InvalidOperationException("Cannot start service " + mName + ".", ex);
            }
        }

        public void Stop()
        {
            if (Status != ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("Cannot stop service " + mName + ": it is not running.");
            }
            kill(int.Parse(File.ReadAllText(mLockFile).Trim()), 15);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// The status is read afresh each time, so there is nothing to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// /proc/PID/status of the process the lock file names, when it is mono-service running
        /// the exe; else null.
        /// </summary>
        private string GetProcessStatus()
        {
            try
            {
                int pid;
                if (mLockFile == null || !int.TryParse(File.ReadAllText(mLockFile).Trim(), out pid))
                {
                    return null;
                }
                string cmdline = File.ReadAllText("/proc/" + pid + "/cmdline");
                return cmdline.Contains(Path.GetFileName(mExe)) ? File.ReadAllText("/proc/" + pid + "/status") : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);
    }
}
