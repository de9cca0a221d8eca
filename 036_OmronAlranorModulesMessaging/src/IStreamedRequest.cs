using System;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// A request whose body is written piece by piece (IConnection.GetStreamedRequest).
    /// </summary>
    public interface IStreamedRequest : IDisposable
    {
        /// <summary>Writes a part of the request body.</summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>Ends the body and returns the response.</summary>
        IResponse GetResponse();

        /// <summary>Closes the request body.</summary>
        void Close();
    }
}
