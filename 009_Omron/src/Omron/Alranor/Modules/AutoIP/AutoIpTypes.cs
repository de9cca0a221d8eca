/*
 * The types the AutoIP service (010), this client library and AutoIpConsole (001) share: the agent,
 * error and service states, the WCF contracts of the service and of its subscriptions, their data,
 * and the WCF setting of the service (registry key OMRON_EDC_Manager\Properties).
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// State of an agent. The service's states set the first six names; the console, this library
    /// and the SystemLibrary read the same values under their own names.
    /// </summary>
    public enum AutoIPState
    {
        LinkDown = 0,
        Doing = 1,
        AUTOIP_DONE = 2,
        Moratorium = 3,
        AdapterLost = 4,
        Suspend = 5,
        IpAddressChanged = 6,

        // AutoIpConsole
        Lost = LinkDown,
        Discovering = Doing,
        Connect = AUTOIP_DONE,
        RecoveredConnect = Moratorium,
        Idle = AdapterLost,

        // AutoIpInfo.SubnetMask: the states that hold an address
        ApipaConfigDone = AUTOIP_DONE,
        ApipaEnabled = Moratorium,

        // SystemLibrary (DirectEthernetNetwork)
        Disappearance = LinkDown,
        WaitStart = Doing,
        Start = AUTOIP_DONE,
        Stop = Moratorium,
        Unknown = AdapterLost,
        Error = Suspend,
    }

    public enum AutoIpError
    {
        NoError = 0,
        MaskedIPAddress = 1,
        ServiceInactive = 2,
        AddressNumExceeded = 3,
        FailedToReadIPAddress = 5,
        FailedToAddIPAddress = 6,
        IPHLP_ADD_IP_ADDRESS_FAILED = 7,
        NotFound = 0x101,
        Inteface = 0x102,
    }

    /// <summary>
    /// State of the service: the ServiceControllerStatus values while it does not run, its own
    /// state (Normal or ApipaEnabled) once it does.
    /// </summary>
    public enum AutoIpServiceState
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        ApipaEnabled = 8,
        Normal = Running,
    }

    [ServiceContract]
    public interface IAutoIpService
    {
        [OperationContract]
        AutoIpServiceState GetState();

        [OperationContract]
        string[] GetAutoIpAgentIDs();

        [OperationContract]
        [FaultContract(typeof(AutoIpOperationAbort))]
        AutoIpAgentInfo GetAutoIpAgentInfo(string id);

        [OperationContract]
        [FaultContract(typeof(AutoIpOperationAbort))]
        void Activate(string id);

        [OperationContract]
        [FaultContract(typeof(AutoIpOperationAbort))]
        void Inactivate(string id);

        [OperationContract]
        [FaultContract(typeof(AutoIpOperationAbort))]
        void Suspend(string id);

        [OperationContract]
        [FaultContract(typeof(AutoIpOperationAbort))]
        void Resume(string id);
    }

    [ServiceContract(CallbackContract = typeof(IAutoIpEvents))]
    public interface IAutoIpSubscriptionService : ISubscriptionService
    {
    }

    public interface IAutoIpEvents
    {
        [OperationContract(IsOneWay = true)]
        void OnMoveNextState(string id, AutoIPState before, AutoIPState after);
    }

    [DataContract]
    public class AutoIpAgentInfo
    {
        [DataMember]
        public string AdapterName { get; set; }

        [DataMember]
        public string AdapterDescription { get; set; }

        [DataMember]
        public string AdapterId { get; set; }

        [DataMember]
        public AutoIpError ErrorCode { get; set; }

        [DataMember]
        public IPAddress IPAddress { get; set; }

        [DataMember]
        public AutoIPState State { get; set; }

        [DataMember]
        public bool Active { get; set; }
    }

    [DataContract]
    public class AutoIpOperationAbort
    {
        [DataMember]
        public int Error { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    public class AutoIpStateChangeEventArgs : EventArgs
    {
        public AutoIpStateChangeEventArgs(string id, AutoIPState before, AutoIPState after)
        {
            Id = id;
            Before = before;
            After = after;
        }

        public string Id { get; private set; }

        public AutoIPState Before { get; private set; }

        public AutoIPState After { get; private set; }
    }

    public class AutoIpWcfSetting : WcfSetting, IWcfSetting
    {
        public AutoIpWcfSetting()
            : base(@"SYSTEM\CurrentControlSet\Services\OMRON_EDC_Manager\Properties")
        {
        }

        public string EndPoint
        {
            get { return "net.pipe://localhost/Omron.Alranor.Modules.AutoIP/"; }
        }
    }
}
