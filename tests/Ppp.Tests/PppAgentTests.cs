using System;
using System.Threading;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.ServiceFrameworks;
using Xunit;

namespace Ppp.Tests
{
    /// <summary>
    /// The USB agent (018) in this process: its state machine on ServiceFrameworks' agent thread,
    /// dialling the device stand-in through the rasapi32 stand-in.
    /// </summary>
    public class PppAgentTests
    {
        [Fact]
        public void AgentDialsOnAcceptAndFollowsApiDisconnectConnectAndUnplug()
        {
            using (var lab = new PppLab())
            {
                lab.Plug();
                IUsbDevice device = PppDeviceManager.GetDevice(PppLab.HardwareKey);
                IPppAgent agent = PppUsbAgent.CreateInstance("Controller", device, new PppSettings());
                agent.Start();
                try
                {
                    Assert.Equal(PppAgentStatus.Disconnected, agent.Status);
                    agent.PostMessage(new RasConnectionAcceptedMessage());
                    // Each status wait allows up to 20000 ms, and its failure message carries the
                    // status and error seen.
                    Assert.True(PppLab.Within(20000, () => agent.Status == PppAgentStatus.Connected), "not Connected: " + agent.Status + " " + agent.Error);
                    Assert.Equal("127.0.77.1", agent.RasConn.RasPppIP.szIpAddress);
                    Assert.Equal("127.0.77.2", agent.RasConn.RasPppIP.szServerIpAddress);

                    agent.PostMessage(new ApiRasDisconnectMessage());
                    Assert.True(PppLab.Within(20000, () => agent.Status == PppAgentStatus.Idle), "not Idle: " + agent.Status);

                    var connect = new MessageAsyncResult(null, null);
                    // The result is set on the agent before the connect message is posted, so the
                    // agent has it to complete. It is cleared again once the wait succeeds.
                    agent.ConnectAsyncResult = connect;
                    agent.PostMessage(new ApiRasConnectMessage(connect));
                    Assert.True(connect.AsyncWaitHandle.WaitOne(20000));
                    Assert.Equal(MessageResult.Success, connect.Result);
                    agent.ConnectAsyncResult = null;
                    Assert.True(PppLab.Within(5000, () => agent.Status == PppAgentStatus.Connected));

                    agent.PostMessage(new DeviceDisconnectedMessage());
                    Assert.True(PppLab.Within(20000, () => agent.Status == PppAgentStatus.Disconnected), "not Disconnected: " + agent.Status);
                    // DeviceOutput ends each line with "\n", so more than 4 parts means at least 4
                    // lines.
                    Assert.True(PppLab.Within(5000, () => lab.DeviceOutput.Split('\n').Length > 4), lab.DeviceOutput);
                    // Two hang-ups are expected, matching the two disconnections above.
                    Assert.Equal(2, lab.DeviceOutput.Split(new[] { "hung up" }, StringSplitOptions.None).Length - 1);
                }
                finally
                {
                    agent.Stop();
                    Assert.True(agent.TerminateEvent.WaitOne(20000));
                }
            }
        }
    }
}
