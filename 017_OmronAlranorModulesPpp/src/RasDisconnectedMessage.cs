/*
 * Defines a RasDisconnected event message with no arguments, so its IMessage.Args returns null.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class RasDisconnectedMessage : MessageBase, IMessage
    {
        int IMessage.EventType
        {
            get { return (int)PppEventType.RasDisconnected; }
        }

        object[] IMessage.Args
        {
            get { return null; }
        }
    }
}
