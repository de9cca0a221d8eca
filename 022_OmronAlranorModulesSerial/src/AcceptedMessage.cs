/*
 * Carries the Accepted event code with no arguments. Its async result is built from a null
 * callback and null state, so no caller callback is attached.
 */
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using System;

namespace Omron.Alranor.Modules.Serial
{
    public class AcceptedMessage : AsyncMessageBase, IMessage
    {
        public AcceptedMessage()
            : base( new MessageAsyncResult( null, null ) )
        {
        }

        int IMessage.EventType
        {
            get { return ( int )AgentEventType.Accepted; }
        }

        Object[] IMessage.Args
        {
            get { return null; }
        }

    }
}
