using System.IO.Ports;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Provides client agent required interface.
    /// </summary>
    public interface IClientAgent
    {
        /// <summary>
        /// Gets the name of agent.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the active flag of agent.
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Gets the status of agent.
        /// </summary>
        SerialAgentStatus Status { get; }

        /// <summary>
        /// Gets the error of agent.
        /// </summary>
        ErrorInformation Error { get; }

        /// <summary>
        /// Gets the device display name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the hardwarekey of device.
        /// </summary>
        string HardwareKey { get; }

        /// <summary>
        /// Gets the USB speed. (Full : 12.0Mbps  High : 480.0Mbps)
        /// </summary>
        string Speed { get; }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets the product number.
        /// </summary>
        string ProductNumber { get; }

        /// <summary>
        /// Gets the lot number.
        /// </summary>
        string LotNumber { get; }

        /// <summary>
        /// Gets or sets the protocol name.
        /// </summary>
        string Protocol { get; set; }

        /// <summary>
        /// Gets a value indicating the open or closed status of this object.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets the port name.
        /// </summary>
        string PortName { get; }

        /// <summary>
        /// Gets or sets the serial baud rate.
        /// </summary>
        BaudRate BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the parity-checking protocol.
        /// </summary>
        Parity Parity { get; set; }

        /// <summary>
        /// Gets or sets the standard length of data bits per byte.
        /// </summary>
        DataBits DataBits { get; set; }

        /// <summary>
        /// Gets or sets the standard number of stopbits per byte.
        /// </summary>
        StopBits StopBits { get; set; }

        /// <summary>
        /// Refreshes the agent status and error.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Opens the serial port.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        void Close();

        /// <summary>
        /// Sends data to and receives data from a serial port.
        /// </summary>
        /// <param name="data">Sending data.</param>
        byte[] Request(RequestData data, int Timeout);
    }
}
