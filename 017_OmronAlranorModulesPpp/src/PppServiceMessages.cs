/*
 * Defines two PPP service messages for the service framework. Each reports its kind through the
 * explicit IMessage.EventType as a PppServiceMessageTypes value and carries no arguments.
 */
using System;

using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;

namespace Omron.Alranor.Modules.Ppp
{
    public class RasConnectionRejectedMessage : AsyncMessageBase, IMessage, IDisposable
    {
        /// <summary>
        /// Creates its own MessageAsyncResult with null arguments, so the caller supplies nothing.
        /// </summary>
        public RasConnectionRejectedMessage()
            : base(new MessageAsyncResult(null, null))
        { }

        int IMessage.EventType
        {
            get
            {
                return (int)PppServiceMessageTypes.RasConnectionRejected;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                return null;
            }
        }
    }

    public class ApiRasConnectMessage : AsyncMessageBase, IMessage, IDisposable
    {
        public ApiRasConnectMessage(MessageAsyncResult asyncResult)
            : base(asyncResult)
        {
            // Base construction runs before this check, so a null result reaches the base
            // constructor before ArgumentNullException is thrown.
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }
        }

        int IMessage.EventType
        {
            get
            {
                return (int)PppServiceMessageTypes.ApiRasConnect;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                return null;
            }
        }
    }
}
