/*
 * Event codes that messages report through IMessage.EventType, cast to int. AcceptedMessage
 * reports Accepted and CloseMessage reports Close.
 */
namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// 機器エージェントのイベントの種別を表現するのに使用します。
    /// </summary>
    public enum AgentEventType : int
    {
        Uninstalled     = 1,
        Disconnected    = 2,
        Accepted        = 3,
        Rejected        = 4,
        Open            = 5,
        Close           = 6,
        Request         = 7
    }
}
