using System;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// A connection to a peer that takes requests and gives responses (HTTP, NXR).
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>True while the connection is open.</summary>
        bool IsConnected { get; }

        /// <summary>The address the connection was made for.</summary>
        string BaseAddress { get; }

        /// <summary>Request timeout in milliseconds; -1 is infinite.</summary>
        int Timeout { get; set; }

        /// <summary>Blocking mode (only true is supported).</summary>
        bool EnableBlocking { get; set; }

        /// <summary>True when streamed requests can be made.</summary>
        bool CanStream { get; }

        /// <summary>Options of the connection.</summary>
        IConnectionOptions ConnectionOptions { get; set; }

        /// <summary>Opens the connection to BaseAddress.</summary>
        void Connect();

        /// <summary>Opens the connection to the given address.</summary>
        void Connect(string uriString);

        /// <summary>Closes the connection.</summary>
        void Close();

        IResponse Request(string textData);
        IResponse Request(string textData, int additionalTimeout);
        IResponse Request(string textData, IRequestType requestType);
        IResponse Request(string textData, int additionalTimeout, IRequestType requestType);
        IResponse Request(byte[] binaryData);
        IResponse Request(byte[] binaryData, int additionalTimeout);
        IResponse Request(byte[] binaryData, IRequestType requestType);
        IResponse Request(byte[] binaryData, int additionalTimeout, IRequestType requestType);

        IResponse RequestTo(string address, string textData);
        IResponse RequestTo(string address, string textData, int additionalTimeout);
        IResponse RequestTo(string address, string textData, IRequestType requestType);
        IResponse RequestTo(string address, string textData, int additionalTimeout, IRequestType requestType);
        IResponse RequestTo(string address, byte[] binaryData);
        IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout);
        IResponse RequestTo(string address, byte[] binaryData, IRequestType requestType);
        IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout, IRequestType requestType);

        IStreamedRequest GetStreamedRequest(long contentLnegth);
        IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout);
        IStreamedRequest GetStreamedRequest(long contentLnegth, IRequestType requestType);
        IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout, IRequestType requestType);
        IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout);
        IStreamedRequest GetStreamedRequest(long contentLnegth, string address, IRequestType requestType);
        IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout, IRequestType requestType);
    }
}
