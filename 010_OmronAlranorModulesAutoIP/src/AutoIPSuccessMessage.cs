/*
 * Carries the address that the address request settled on to the handler registered for the
 * AutoIPSuccess event. The same IPAddress instance is exposed by the property and packed as the
 * single handler argument.
 */
using System.Net;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    public class AutoIPSuccessMessage : MessageBase, IMessage
    {
        private IPAddress mAddress;

        public AutoIPSuccessMessage(IPAddress address)
        {
            this.mAddress = address;
        }

        public IPAddress IPAddress
        {
            get
            {
                return this.mAddress;
            }
        }

        int IMessage.EventType
        {
            get
            {
                return (int) AutoIpEventType.AutoIPSuccess;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                // Args holds exactly one item, so the handler for AutoIPSuccess receives only the
                // address.
                return new object[] {
                    this.mAddress
                };
            }
        }

        public override void Dispose(bool disposing)
        {
              AutoIpLogger.MessageTrace.Trace("AutoIPSuccessMessage.Dispose()");
              base.Dispose(disposing);
        }
    }
}
