/*
 * Agent status codes, returned by ISerialAgent.Status, ISerialAgentState.State and the host's
 * GetAgentStatus. UnKnown is the zero value.
 */
namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// 機器エージェントのステータスを表現するのに使用します。
    /// </summary>
    public enum SerialAgentStatus : int
    {
        UnKnown         = 0x00,
        Uninstalled     = 0x01,
        Disconnected    = 0x02,
        Rejected        = 0x04,
        Idle            = 0x80,
        Opened          = 0x20
    }
}
