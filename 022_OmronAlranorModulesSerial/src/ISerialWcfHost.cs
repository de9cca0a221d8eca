/*
 * WCF service contract that clients use to query and drive serial device agents, alongside the
 * keep-alive operations it inherits. Every Begin or single-call operation is marked IsInitiating
 * and declares ErrorInformation as its fault type. Queries identify an agent by name, and
 * operations tied to a client also pass that client's Guid. Open, Close and Request follow the
 * asynchronous Begin/End pattern, and each End returns ResponseData.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Omron.Alranor.Modules.Serial
{
    [ServiceContract( Namespace = "net.pipe://Omron.Alranor.Modules.Serial.SerialService" )]
    public interface ISerialWcfHost : IKeepAliveService , IDisposable
    {
        [FaultContract( typeof(ErrorInformation) )]
        [OperationContract( IsInitiating = true )]
        bool IsExistAgent( string agentName );

        [OperationContract( IsInitiating = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        string[] GetAgentNames( string group, bool all );

        [FaultContract( typeof( ErrorInformation ) )]
        [OperationContract( IsInitiating = true )]
        ErrorInformation GetError();

        [FaultContract( typeof( ErrorInformation ) )]
        [OperationContract( IsInitiating = true )]
        AgentInformation GetAgentInformation( string agentName, Guid guid );

        [FaultContract( typeof( ErrorInformation ) )]
        [OperationContract( IsInitiating = true )]
        SerialAgentStatus GetAgentStatus( string agentName );

        [OperationContract( IsInitiating = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        bool IsOpen( string agentName, Guid guid );

        [OperationContract( IsInitiating = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        bool SetSerialParameter( string agentName, SerialParameter param );

        [OperationContract( IsInitiating = true, AsyncPattern = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        IAsyncResult BeginOpen( string agentName, Guid guid, string protocol, SerialParameter param, AsyncCallback callback, Object state );

        /// <summary>
        /// End methods carry no attributes because WCF's asynchronous pattern describes the
        /// operation on its Begin method. Each End returns the ResponseData of the finished call.
        /// </summary>
        ResponseData EndOpen( IAsyncResult asyncResult );

        [OperationContract( IsInitiating = true, AsyncPattern = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        IAsyncResult BeginClose( string agentName, Guid guid, AsyncCallback callback, Object state );

        ResponseData EndClose( IAsyncResult asyncResult );

        /// <summary>
        /// timeout is a DateTime, a point in time rather than a duration, matching the type of
        /// SerialAsyncResult.Timeout.
        /// </summary>
        [OperationContract( IsInitiating = true, AsyncPattern = true )]
        [FaultContract( typeof( ErrorInformation ) )]
        IAsyncResult BeginRequest( string agentName, Guid guid, RequestData data, DateTime timeout, AsyncCallback callback, Object state );


        ResponseData EndRequest( IAsyncResult asyncResult );
    }
}
