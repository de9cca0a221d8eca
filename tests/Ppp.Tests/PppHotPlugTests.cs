using System;
using System.IO;
using System.Threading;
using Omron.Alranor.Modules.Ppp;
using Xunit;

namespace Ppp.Tests
{
    /// <summary>
    /// The service's hot-plug path in this process (the driver's named events are not shared
    /// between processes under Mono): the device-change notifier, on its event, finds the device
    /// plugged in after the start, and the agent manager makes its agent from the plug-in, which
    /// dials; unplugging it disconnects the agent.
    /// </summary>
    public class PppHotPlugTests
    {
        [Fact]
        public void DevicePluggedInAfterTheStartGetsAnAgentThatConnects()
        {
            // The agent manager loads the plug-in from the entry assembly's folder, bin/: run there
            // in an application domain whose entry assembly is a program of bin/.
            // The domain is not unloaded: Mono 6.8 may abort unloading one that ran native threads.
            AppDomain domain = AppDomain.CreateDomain("hot-plug", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(PppHotPlugTests).Assembly.Location) });
            domain.ExecuteAssembly(Path.Combine(PppLab.Bin, "DirectLineDevice.exe"), new[] { "--help" });
            domain.DoCallBack(HotPlug);
            // Connected, then Disconnected (as numbers: the status enum has aliases).
            Assert.Equal((int)PppAgentStatus.Connected + " " + (int)PppAgentStatus.Disconnected, domain.GetData("result"));
        }

        private static void HotPlug()
        {
            var lab = new PppLab();
            var settings = new PppSettings();
            AgentManager manager = AgentManager.CreateInstance(settings);
            manager.Initialize();
            manager.Start();
            var notifier = new DeviceChangeNotifier(manager);
            notifier.Initialize(settings);
            notifier.Start();
            string result = "";
            try
            {
                lab.Plug();
                using (var enable = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\OCUsbSerial_DeviceEnable"))
                {
                    enable.Set();
                }
                IPppAgent agent = null;
                PppLab.Within(30000, () => (agent = AgentList.Find(PppLab.AgentName)) != null && agent.Status == PppAgentStatus.Connected);
                result = agent == null ? "none" : ((int)agent.Status).ToString();

                lab.Unplug();
                using (var disable = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\OCUsbSerial_DeviceDisable"))
                {
                    disable.Set();
                }
                PppLab.Within(30000, () => agent != null && agent.Status == PppAgentStatus.Disconnected);
                result += " " + (agent == null ? "none" : ((int)agent.Status).ToString());
            }
            finally
            {
                notifier.Stop();
                manager.Terminate(null);
                manager.Stop();
                manager.TerminateEvent.WaitOne(30000);
                AppDomain.CurrentDomain.SetData("result", result);
                lab.Dispose();
            }
        }
    }
}
