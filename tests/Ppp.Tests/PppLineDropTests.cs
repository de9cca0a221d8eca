using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Omron.Alranor.Modules.Ppp;
using Xunit;

namespace Ppp.Tests
{
    /// <summary>
    /// The service (016) and its USB agent (018) when the device ends the call: the rasapi32
    /// stand-in raises the line-drop event, and when the device cannot be dialled (error 633) the
    /// agent disables it through the device layer and waits for the driver's event.
    /// </summary>
    public class PppLineDropTests
    {
        private static void StartConnected(PppLab lab)
        {
            lab.Plug();
            lab.StartService();
            Assert.True(PppLab.Within(60000, () =>
            {
                bool connected = false;
                PppLab.Bounded(10000, () => connected = new PppService().GetAgents("Controller", false).Length == 1);
                return connected;
            }), "the agent did not connect");
        }

        private static List<int> Subscribe(List<int> changes)
        {
            PppNotification.StatusChange += (sender, e) => { lock (changes) changes.Add((int)e.Status); };
            PppLab.Bounded(30000, () => PppNotification.Subscribe());
            return changes;
        }

        [Fact]
        public void LineDroppedByThePluggedInDeviceGoesDownAndIsDialledAgain()
        {
            using (var lab = new PppLab())
            {
                StartConnected(lab);
                var changes = Subscribe(new List<int>());
                lab.HangUp();
                // Compared as numbers: the status enum has aliases (RasLinkDown = Negotiate).
                Assert.True(PppLab.Within(30000, () => { lock (changes) return changes.Count >= 2; }), "no status change");
                lock (changes) Assert.Equal(new[] { (int)PppAgentStatus.RasLinkDown, (int)PppAgentStatus.Connected }, changes.Take(2));
                PppLab.Bounded(30000, () =>
                {
                    PppAgent agent = new PppService().GetAgents("Controller", true).Single();
                    Assert.Equal(PppAgentStatus.Connected, agent.Status);
                    Assert.Equal(IPAddress.Parse("127.0.77.2"), agent.HostIPAddress);
                });
                Assert.Equal(2, lab.DeviceOutput.Split(new[] { "dialled" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void ConnectToAGoneDeviceDisablesItAndEndsOnceItIsBack()
        {
            using (var lab = new PppLab())
            {
                StartConnected(lab);
                var changes = Subscribe(new List<int>());
                PppAgent agent = null;
                PppLab.Bounded(30000, () =>
                {
                    agent = new PppService().GetAgents("Controller", true).Single();
                    agent.Disconnect();
                });
                Assert.True(PppLab.Within(20000, () => { agent.Refresh(); return agent.Status == PppAgentStatus.Idle; }), "not Idle");
                lab.KillDevice();
                Task connect = Task.Run(() => agent.Connect());
                // 633: the agent disables the device, the driver's event moves it to Disconnected.
                Assert.True(PppLab.Within(30000, () => { lock (changes) return changes.Contains((int)PppAgentStatus.Disconnected); }), "not disabled");
                Assert.False(connect.IsCompleted);
                lab.Plug();
                Assert.True(connect.Wait(60000), "Connect did not return");
                PppLab.Bounded(30000, () => { agent.Refresh(); Assert.Equal(PppAgentStatus.Connected, agent.Status); });
                Assert.True(lab.StopService(), "the service did not stop");
            }
        }
    }
}
