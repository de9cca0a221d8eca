using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

// RasAPI.cs imports this namespace; it holds no type.
namespace Omron.Alranor.Modules.Ppp.Common
{
}

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// The subscription contract of the PPP service: Subscribe/Unsubscribe, with the status
    /// events of <see cref="IPppEvents"/> as its callbacks.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPppEvents))]
    public interface IPppSubscriptionService : ISubscriptionService
    {
    }

    /// <summary>
    /// Event numbers of the agent messages. An agent registers its handlers under the
    /// <see cref="AgentEventType"/> numbers, so these carry the same values.
    /// </summary>
    public enum PppEventType
    {
        DeviceUninstalled = AgentEventType.DeviceUninstalled,
        RasDisconnected = AgentEventType.RasDisconnected,
        RasFailed = AgentEventType.RasFailed,
        RasNegotiate = 0x0000000A,
        AgentManUninstalled = 0x00000100,
        AgentManInstalled = 0x00000101,
        AgentManReinstalled = 0x00000102,
        AgentManSuspend = 0x00000105,
        AgentManResume = 0x00000106,
    }

    /// <summary>
    /// Event numbers of the messages the service sends to an agent (see <see cref="AgentEventType"/>).
    /// </summary>
    public enum PppServiceMessageTypes
    {
        RasConnectionRejected = AgentEventType.RasConnectionRejected,
        ApiRasConnect = AgentEventType.ApiRasConnect,
    }

    /// <summary>
    /// Event numbers an agent registers its state handlers under (see <see cref="AgentEventType"/>).
    /// </summary>
    public enum PppAgentEventType
    {
        Uninstalled = AgentEventType.DeviceUninstalled,
        DeviceDisconnected = AgentEventType.DeviceDisconnected,
        RasConnectionAccepted = AgentEventType.RasConnectionAccepted,
        RasConnectionRejected = AgentEventType.RasConnectionRejected,
        ApiRasConnect = AgentEventType.ApiRasConnect,
        ApiRasDisconnect = AgentEventType.ApiRasDisconnect,
        RasConnected = AgentEventType.RasConnected,
        RasDisconnected = AgentEventType.RasDisconnected,
        RasFailed = AgentEventType.RasFailed,
    }

    /// <summary>
    /// Sub code of the IP routing errors: they are raised by the agent.
    /// </summary>
    public enum PppErrorSubCode : uint
    {
        IpRouting = SubCode.Agent,
    }

    /// <summary>
    /// Detail codes of the IP routing errors.
    /// </summary>
    public enum PppErrorDetail : uint
    {
        CreateNetworksBrowser = AgentError.NetworkBrowser,
    }
}
