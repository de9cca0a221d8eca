/*
 * Tests that run the client library against the PPP service and its USB agent. PppClientTests
 * share one RunningService fixture: it plugs the device in, starts the service and waits until one
 * agent is listed. Because xUnit builds a new test-class instance per test, each test adds its own
 * status-change handler, calls Subscribe, and removes the handler in Dispose. Changes then waits
 * for and drains the statuses recorded since its last call. Every test body runs inside
 * PppLab.Bounded, which gives up after the time given. Each test leaves the agent Connected for
 * the next one. PppServiceStopTests uses a lab of its own, because it stops the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.ServiceFrameworks;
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
                // Each probe is bounded to 10 s, and the wait ends when exactly one agent is
                // listed.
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
    public class PppClientTests : IClassFixture<RunningService>, IDisposable
    {
        private const int Negotiate = (int)PppAgentStatus.Negotiate, Connected = (int)PppAgentStatus.Connected;
        private readonly PppLab mLab;
        /// <summary>
        /// Filled by the notification handler and read by Changes, so every access takes its lock.
        /// </summary>
        private readonly List<int> mChanges = new List<int>();

        public PppClientTests(RunningService service)
        {
            mLab = service.Lab;
            PppNotification.StatusChange += OnStatusChange;
            PppLab.Bounded(30000, () => PppNotification.Subscribe());
        }

        public void Dispose()
        {
            PppNotification.StatusChange -= OnStatusChange;
        }

        private void OnStatusChange(object sender, PppEventArgs e)
        {
            lock (mChanges) mChanges.Add((int)e.Status);
        }

        /// <summary>
        /// Waits until count status changes have come since the last call and takes them, as
        /// numbers: the status enum has aliases (e.g. Active = Connected).
        /// </summary>
        private int[] Changes(int count)
        {
            Assert.True(PppLab.Within(30000, () => { lock (mChanges) return mChanges.Count >= count; }), "status changes missing");
            lock (mChanges)
            {
                // Taking the snapshot and clearing inside one lock loses no change. All the
                // changes collected are returned, so an extra one makes the caller's Equal fail.
                int[] changes = mChanges.ToArray();
                mChanges.Clear();
                return changes;
            }
        }

        [Fact]
        public void AgentIsListedConnectedDisconnectedAndConnectedAgainWithItsStatusChanges()
        {
            PppLab.Bounded(90000, () => ListedConnectedDisconnectedAndConnectedAgain());
        }

        private void ListedConnectedDisconnectedAndConnectedAgain()
        {
            PppAgent agent = new PppService().GetAgents("Controller", true).Single();
            Assert.Equal(PppLab.HardwareKey, agent.HardwareKey);
            Assert.Equal("Controller " + PppLab.DeviceName, agent.Name);
            Assert.Equal(PppAgentStatus.Connected, agent.Status);
            Assert.Equal(IPAddress.Parse("127.0.77.1"), agent.GuestIPAddress);
            Assert.Equal(IPAddress.Parse("127.0.77.2"), agent.HostIPAddress);

            agent.Disconnect();
            // Refresh re-reads the agent from the service on every poll.
            Assert.True(PppLab.Within(20000, () => { agent.Refresh(); return agent.Status == PppAgentStatus.Idle; }), "not Idle");
            // Once the agent is Idle, its host address reads 0.0.0.0.
            Assert.Equal(IPAddress.Parse("0.0.0.0"), agent.HostIPAddress);

            agent.Connect();
            agent.Refresh();
            Assert.Equal(PppAgentStatus.Connected, agent.Status);
            Assert.Equal(IPAddress.Parse("127.0.77.2"), agent.HostIPAddress);
            // Disconnect and Connect produce these four changes, in this order.
            Assert.Equal(new[] { (int)PppAgentStatus.Disconnecting, (int)PppAgentStatus.Idle, Negotiate, Connected }, Changes(4));
        }

        [Fact]
        public void DroppedLineIsDialledAgainAndAnUnpluggedDeviceDisconnectsTheAgentUntilPluggedIn()
        {
            PppLab.Bounded(120000, () => DroppedLineAndUnplug());
        }

        private void DroppedLineAndUnplug()
        {
            PppAgent agent = new PppService().GetAgents("Controller", true).Single();
            // The device ends the call itself. The agent dials again, reporting only Negotiate and
            // then Connected.
            mLab.HangUp();
            Assert.Equal(new[] { Negotiate, Connected }, Changes(2));

            mLab.Unplug();
            Assert.Equal(new[] { (int)PppAgentStatus.Disconnected }, Changes(1));
            agent.Refresh();
            Assert.Equal(PppAgentStatus.Disconnected, agent.Status);
            Assert.Equal(IPAddress.Parse("0.0.0.0"), agent.HostIPAddress);
            // While the agent is Disconnected, Connect is refused with detail code 0x201, the same
            // code as when it is already Connected.
            Assert.Equal(0x201u, Assert.Throws<PppException>(() => agent.Connect()).ErrorInfo.DetailCode);

            mLab.Plug();
            // Plugging the device back in makes the agent dial again, leaving it Connected for the
            // next test.
            Assert.Equal(new[] { Negotiate, Connected }, Changes(2));
        }

        [Fact]
        public void ConnectToADeviceThatDoesNotAnswerEndsOnceTheAgentsRecoveryReachesItAgain()
        {
            PppLab.Bounded(120000, () => ConnectRecovers());
        }

        private void ConnectRecovers()
        {
            PppAgent agent = new PppService().GetAgents("Controller", true).Single();
            agent.Disconnect();
            Assert.True(PppLab.Within(20000, () => { agent.Refresh(); return agent.Status == PppAgentStatus.Idle; }), "not Idle");
            mLab.Kill();
            // Drains the Disconnecting and Idle changes caused by the Disconnect above.
            Changes(2);
            // Connect runs on a task because it does not return until the agent's recovery reaches
            // the device again.
            var connect = System.Threading.Tasks.Task.Run(() => agent.Connect());
            // Error 633: the agent disables the device, re-enables it and dials again.
            Assert.Equal(new[] { Negotiate, (int)PppAgentStatus.Disconnected }, Changes(2));
            Assert.False(connect.IsCompleted);
            // Meanwhile the host answers queries on the agent, and refuses a second Connect
            // without losing the pending one.
            var setting = new PppWcfSetting();
            // A WCF channel opened straight to the host, bypassing the client library, to query it
            // while a Connect is pending.
            IPppWcfHost host = WcfSetting.Open(() => new ChannelFactory<IPppWcfHost>(setting.GetBinding(),
                new EndpointAddress(setting.GetAddress(((IWcfSetting)setting).EndPoint))).CreateChannel(), setting.OpenTimeout);
            PppLab.Bounded(15000, () => host.GetAgentInformation(PppLab.AgentName));
            PppLab.Bounded(15000, () => Assert.Equal(0x201u,
                Assert.Throws<FaultException<ErrorInformation>>(() => host.Connect(PppLab.AgentName)).Detail.DetailCode));
            ((IClientChannel)host).Abort();
            // Plugging the device in again lets the agent's recovery reach it, and the pending
            // Connect then returns.
            mLab.Plug();
            Assert.True(connect.Wait(60000), "Connect did not return");
            agent.Refresh();
            Assert.Equal(PppAgentStatus.Connected, agent.Status);
        }

        [Fact]
        public void ConnectIsRefusedUnlessIdle()
        {
            PppLab.Bounded(30000, () => ConnectRefused());
        }

        private static void ConnectRefused()
        {
            PppAgent agent = new PppService().GetAgents("Controller", true).Single();
            // The fixture's agent is Connected, so Connect is refused with 0x201, and its status
            // stays unchanged.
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
            // An unknown agent name or group is refused with ArgumentException, and afterwards the
            // service reports no error.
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
                // Waits until the device has been dialled, so that stopping the service has a call
                // to hang up.
                Assert.True(PppLab.Within(30000, () => lab.DeviceOutput.Contains("dialled *99#")), "not dialled");
                Assert.True(lab.StopService(), "the service did not stop");
                Assert.Contains("hung up", lab.DeviceOutput);
            }
        }
    }
}
