/*
 * One state in the agent's state machine. It has one handler per AgentEventType value, and Open,
 * Close and Request take the request's SerialAsyncResult. It also reports its SerialAgentStatus.
 */
namespace Omron.Alranor.Modules.Serial
{
    public interface ISerialAgentState : Omron.Alranor.Modules.ServiceFrameworks.IAgentState
    {
        SerialAgentStatus State { get; }
        
        void OnUninstalled();
        
        void OnDisconnected();
        
        void OnAccepted();
        
        void OnRejected();
        
        void OnOpen( SerialAsyncResult args );
        
        void OnClose( SerialAsyncResult args );
        
        void OnRequest( SerialAsyncResult args );
    }
}
