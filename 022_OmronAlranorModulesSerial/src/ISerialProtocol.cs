/*
 * Protocol contract that adds the fixed line settings a protocol needs, a settable handshake and a
 * header size.
 */
using System.IO.Ports;

namespace Omron.Alranor.Modules.Serial
{
    public interface ISerialProtocol : IProtocol
    {
        Handshake Handshake { get; set; }
        int BaudRate { get; }
        Parity Parity { get; }
        int DataBits { get; }
        StopBits StopBits { get; }
        int HeaderSize { get; }
    }
}
