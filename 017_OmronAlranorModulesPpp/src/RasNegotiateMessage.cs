/*
 * Defines a RasNegotiate event message with no arguments, so its IMessage.Args returns null.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class RasNegotiateMessage : MessageBase, IMessage
    {
        int IMessage.EventType
        {
            get { return (int)PppEventType.RasNegotiate; }
        }

        object[] IMessage.Args
        {
            get { return null; }
        }
    }
}
