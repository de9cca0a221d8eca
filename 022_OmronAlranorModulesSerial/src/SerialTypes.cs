/*
 * The Serial types the service, its agents and the client share that the first commit uses
 * without holding them: the data the WCF contract carries (AgentInformation, SerialParameter,
 * SerialEventArgs), the subscription contract, the agent name, the status publisher, the error
 * facilities and the Disconnected/Rejected agent messages.
 */
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Sub-codes of ErrorInformation (the values of SubCode).
    /// </summary>
    public static class Facility
    {
        public const uint Service = (uint)SubCode.Service;
        public const uint Agent = (uint)SubCode.Agent;
    }

    /// <summary>
    /// Line settings of an agent's connection.
    /// </summary>
    [DataContract]
    public class SerialParameter
    {
        [DataMember]
        public string PortName { get; set; }

        [DataMember]
        public int BaudRate { get; set; }

        [DataMember]
        public Parity Parity { get; set; }

        [DataMember]
        public int DataBits { get; set; }

        [DataMember]
        public StopBits StopBits { get; set; }
    }

    /// <summary>
    /// A snapshot of an agent, its device and product, and its connection's line settings.
    /// </summary>
    [DataContract]
    public class AgentInformation
    {
        public AgentInformation(ISerialAgent agent, Guid guid)
        {
            Name = agent.AgentName;
            Status = agent.Status;
            // Accepted agents are the ones the service lists for clients (Idle or Opened).
            Active = Status == SerialAgentStatus.Idle || Status == SerialAgentStatus.Opened;
            Error = agent.Error == null ? null : agent.Error.ErrorInfo;
            Device = new DeviceInformation { DisplayName = agent.TargetDevice.DisplayName, HardwareKey = agent.TargetDevice.HardwareKey };
            IProduct product = agent.TargetDevice.GetProduct();
            Product = new ProductInformation
            {
                Speed = string.IsNullOrEmpty(product.DeviceInfo) ? "Full" : product.DeviceInfo,
                ProductName = product.Name,
                ProductNumber = product.Number,
                LotNumber = product.LotNumber,
            };
            ISerialConnection connection = agent.Connection;
            Serial = new SerialParameter
            {
                PortName = connection.PortName,
                BaudRate = connection.BaudRate,
                Parity = connection.Parity,
                DataBits = connection.DataBits,
                StopBits = connection.StopBits,
            };
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public SerialAgentStatus Status { get; set; }

        [DataMember]
        public ErrorInformation Error { get; set; }

        [DataMember]
        public DeviceInformation Device { get; set; }

        [DataMember]
        public ProductInformation Product { get; set; }

        [DataMember]
        public SerialParameter Serial { get; set; }

        [DataContract]
        public class DeviceInformation
        {
            [DataMember]
            public string DisplayName { get; set; }

            [DataMember]
            public string HardwareKey { get; set; }
        }

        [DataContract]
        public class ProductInformation
        {
            [DataMember]
            public string Speed { get; set; }

            [DataMember]
            public string ProductName { get; set; }

            [DataMember]
            public string ProductNumber { get; set; }

            [DataMember]
            public string LotNumber { get; set; }
        }
    }

    /// <summary>
    /// A status change of an agent, sent to the subscribers.
    /// </summary>
    [DataContract]
    public class SerialEventArgs : EventArgs
    {
        public SerialEventArgs(string name, SerialAgentStatus status)
        {
            Name = name;
            Status = status;
        }

        /// <summary>
        /// The display name of the agent's device.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public SerialAgentStatus Status { get; set; }
    }

    [ServiceContract(CallbackContract = typeof(ISerialEvents))]
    public interface ISerialSubscriptionService : ISubscriptionService
    {
    }

    /// <summary>
    /// Publishes the agents' status changes to the subscribers.
    /// </summary>
    public class Publisher : PublishService<ISerialEvents>, ISerialEvents
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStatusChange(SerialEventArgs args)
        {
            FireEvent(args);
        }
    }

    public static class AgentNameGenerator
    {
        /// <summary>
        /// One agent per group and device: "group hardwareKey".
        /// </summary>
        public static string GenerateAgentName(string group, string hardwareKey)
        {
            return group + " " + hardwareKey;
        }
    }

    public class DisconnectedMessage : MessageBase, IMessage
    {
        int IMessage.EventType
        {
            get { return (int)AgentEventType.Disconnected; }
        }

        object[] IMessage.Args
        {
            get { return null; }
        }
    }

    public class RejectedMessage : MessageBase, IMessage
    {
        int IMessage.EventType
        {
            get { return (int)AgentEventType.Rejected; }
        }

        object[] IMessage.Args
        {
            get { return null; }
        }
    }
}
