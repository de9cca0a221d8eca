using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Omron.Alranor.Modules.Serial;
using Xunit;

namespace Serial.Tests
{
    /// <summary>
    /// The hot-plug path, in this process (Mono shares named events only within a process): the
    /// service's agent manager and device change notifier, woken by Global\OCUsbAc_DeviceEnable and
    /// Global\OCUsbAc_DeviceDisable, create agents from the plug-in and move them on.
    /// </summary>
    public class HotPlugTests
    {
        [Fact]
        public void APluggedDeviceGetsAnAgentThatTheSingletonGroupRejectsAndUnpluggingDisconnectsIt()
        {
            using (var lab = new SerialServiceLab())
            {
                lab.Plug("COM5");
                // The plug-ins are found beside the entry assembly: the service exe, in a domain of its own.
                AppDomain domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = SerialServiceLab.Bin });
                try
                {
                    var service = (InProcessService)domain.CreateInstanceFromAndUnwrap(typeof(InProcessService).Assembly.Location, typeof(InProcessService).FullName);
                    service.Start(Path.Combine(SerialServiceLab.Bin, SerialServiceLab.ServiceExe));
                    Assert.Equal(SerialAgentStatus.Idle, service.WaitFor("COM5", SerialAgentStatus.Idle));

                    lab.Plug("COM6");
                    service.Signal(@"Global\OCUsbAc_DeviceEnable");
                    Assert.Equal(SerialAgentStatus.Rejected, service.WaitFor("COM6", SerialAgentStatus.Rejected));

                    lab.Unplug("COM6");
                    service.Signal(@"Global\OCUsbAc_DeviceDisable");
                    Assert.Equal(SerialAgentStatus.Disconnected, service.WaitFor("COM6", SerialAgentStatus.Disconnected));
                    Assert.Equal(SerialAgentStatus.Idle, service.WaitFor("COM5", SerialAgentStatus.Idle));
                    service.Stop();
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }
    }

    /// <summary>
    /// The service's device side, run in the domain it is created in.
    /// </summary>
    public class InProcessService : MarshalByRefObject
    {
        private AgentManager manager;
        private DeviceChangeNotifier notifier;

        /// <summary>
        /// Runs the service exe's Main as mono-service does (its ServiceBase.Run hands the services
        /// over), then starts what OnStart starts after the WCF hosts.
        /// </summary>
        public void Start(string exe)
        {
            FieldInfo run = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            run.SetValue(null, Delegate.CreateDelegate(run.FieldType, typeof(InProcessService).GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic)));
            AppDomain.CurrentDomain.ExecuteAssembly(exe);
            var settings = new ServiceSettings();
            manager = AgentManager.CreateInstance(settings);
            manager.Initialize();
            manager.Start();
            notifier = new DeviceChangeNotifier(manager);
            notifier.Initialize(settings);
            notifier.Start();
        }

        private static void Run(ServiceBase[] services)
        {
        }

        public void Signal(string name)
        {
            using (EventWaitHandle handle = EventWaitHandle.OpenExisting(name))
            {
                handle.Set();
            }
        }

        /// <summary>
        /// The status of the port's agent once it is the one expected, or after 10 s.
        /// </summary>
        public SerialAgentStatus WaitFor(string port, SerialAgentStatus status)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                ISerialAgent agent = AgentList.Find("Coupler", SerialServiceLab.HardwareKey(port));
                SerialAgentStatus current = agent == null ? SerialAgentStatus.UnKnown : agent.Status;
                if (current == status || DateTime.Now > end)
                {
                    return current;
                }
                Thread.Sleep(100);
            }
        }

        public void Stop()
        {
            notifier.Stop();
            manager.Terminate(null);
            manager.Stop();
            manager.TerminateEvent.WaitOne(10000);
        }
    }
}
