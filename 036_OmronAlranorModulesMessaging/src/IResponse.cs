using System;
using System.IO;
using System.Text;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// The response to a request made through an IConnection.
    /// </summary>
    public interface IResponse : IDisposable
    {
        /// <summary>Length of the response data.</summary>
        long ContentLength { get; }

        /// <summary>Read timeout in milliseconds; -1 is infinite.</summary>
        int Timeout { get; set; }

        BinaryReader GetBinaryReader();
        StreamReader GetStreamReader();
        StreamReader GetStreamReader(Encoding encoding);
        string GetString();
        byte[] GetBytes();
        void Close();
    }
}
