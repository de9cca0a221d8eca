namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Sub-code of the agent's errors.
    /// </summary>
    internal enum ErrorGroup : uint
    {
        SERIAL_GROUP_NO_NAME = SubCode.Agent,
    }

    /// <summary>
    /// Detail codes of the agent's errors (the AgentError values the client maps to StatusCode).
    /// </summary>
    internal enum SerialErrorCodes : uint
    {
        E_SERIAL_PORT_ALREADY_OPENED = AgentError.AlreadyPortOpened,
        E_SERIAL_USED_OTHER_PROTOCOL = AgentError.UsedOtherProtocol,
        E_SERIAL_OPEN_PORT_FALSE = AgentError.PortOpeningError,
        E_SERIAL_CLOSE_PORT_FALSE = AgentError.PortClosingError,
        E_SERIAL_PORT_NOT_OPENED = AgentError.PortNotOpened,
        E_SERIAL_WRITE_FALSE = AgentError.WritingError,
        E_CANNOT_IDENTIFICATION_ERROR = StatusCode.Unknown,
    }
}
