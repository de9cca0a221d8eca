using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Omron.Alranor.Modules.Ppp;
using Xunit;

namespace Ppp.Tests
{
    /// <summary>
    /// The DirectLine device stand-in plugged in before the service starts, and the service, which
    /// dials it from its start.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        public readonly PppLab Lab = new PppLab();

        public RunningService()
        {
            Lab.Plug();
            Lab.StartService();
            Assert.True(PppLab.Within(60000, () =>
            {
                bool connected = false;
                PppLab.Bounded(10000, () => connected = new PppService().GetAgents("Controller", false).Length == 1);
                return connected;
            }), "the agent did not connect");
        }

        public void Dispose()
        {
            Lab.Dispose();
        }
    }

    /// <summary>
    /// The client library (015) against the running service (016) and its USB agent (018).
    /// </summary>
    public class PppClientTests : IClassFixture<RunningService>
    {
        [Fact]
        public void AgentIsListedConnectedDisconnectedAndConnectedAgainWithItsStatusChanges()
        {
            PppLab.Bounded(90000, () => ListedConnectedDisconnectedAndConnectedAgain());
        }

        private static void ListedConnectedDisconnectedAndConnectedAgain()
        {
            var changes = new List<PppAgentStatus>();
            EventHandler<PppEventArgs> handler = (sender, e) => { lock (changes) changes.Add(e.Status); };
            PppNotification.StatusChange += handler;
            try
            {
                PppNotification.Subscribe();
                PppAgent agent = new PppService().GetAgents("Controller", true).Single();
                Assert.Equal(PppLab.HardwareKey, agent.HardwareKey);
                Assert.Equal("Controller " + PppLab.DeviceName, agent.Name);
                Assert.Equal(PppAgentStatus.Connected, agent.Status);
                Assert.Equal(IPAddress.Parse("127.0.77.1"), agent.GuestIPAddress);
                Assert.Equal(IPAddress.Parse("127.0.77.2"), agent.HostIPAddress);

                agent.Disconnect();
                Assert.True(PppLab.Within(20000, () => { agent.Refresh(); return agent.Status == PppAgentStatus.Idle; }), "not Idle");
                Assert.Equal(IPAddress.Parse("0.0.0.0"), agent.HostIPAddress);

                agent.Connect();
                agent.Refresh();
                Assert.Equal(PppAgentStatus.Connected, agent.Status);
                Assert.Equal(IPAddress.Parse("127.0.77.2"), agent.HostIPAddress);
                Assert.True(PppLab.Within(10000, () => { lock (changes) return changes.Count >= 4; }));
                lock (changes)
                {
                    // Compared as numbers: the status enum has aliases (e.g. Active = Connected).
                    var expected = new[] { PppAgentStatus.Disconnecting, PppAgentStatus.Idle, PppAgentStatus.Negotiate, PppAgentStatus.Connected };
                    Assert.Equal(expected.Select(s => (int)s), changes.Take(4).Select(s => (int)s));
                }
            }
            finally
            {
                PppNotification.StatusChange -= handler;
            }
        }

        [Fact]
        public void ConnectIsRefusedUnlessIdle()
        {
            PppLab.Bounded(30000, () => ConnectRefused());
        }

        private static void ConnectRefused()
        {
            PppAgent agent = new PppService().GetAgents("Controller", true).Single();
            Assert.Equal(PppAgentStatus.Connected, agent.Status);
            PppException refused = Assert.Throws<PppException>(() => agent.Connect());
            Assert.Equal(0x201u, refused.ErrorInfo.DetailCode);
            agent.Refresh();
            Assert.Equal(PppAgentStatus.Connected, agent.Status);
        }

        [Fact]
        public void UnknownAgentIsRefused()
        {
            PppLab.Bounded(30000, () => UnknownRefused());
        }

        private static void UnknownRefused()
        {
            Assert.Throws<ArgumentException>(() => new PppAgent("Controller nothing"));
            Assert.Throws<ArgumentException>(() => new PppService().GetAgents("nothing", true));
            Assert.Null(new PppService().GetError());
        }
    }

    public class PppServiceStopTests
    {
        [Fact]
        public void StoppingTheServiceHangsUp()
        {
            using (var lab = new PppLab())
            {
                lab.Plug();
                lab.StartService();
                Assert.True(PppLab.Within(30000, () => lab.DeviceOutput.Contains("dialled *99#")), "not dialled");
                Assert.True(lab.StopService(), "the service did not stop");
                Assert.Contains("hung up", lab.DeviceOutput);
            }
        }
    }
}
