/*
 * Carries the Close event code and wraps the SerialAsyncResult of a close request. The constructor
 * rejects a null result. Args is fixed as a one-element array holding the base class's
 * AsyncResult.
 */
using Omron.Alranor.Modules.ServiceFrameworks;
using System;

namespace Omron.Alranor.Modules.Serial
{
    public class CloseMessage : SerialAsyncBase, IMessage
    {
        private readonly Object[] args;

        public CloseMessage(SerialAsyncResult async)
            : base(async)
        {
            if (async == null)
            {
                throw new ArgumentNullException("async");
            }
            this.args = new Object[]{ this.AsyncResult };
        }

        int IMessage.EventType
        {
            get { return (int)AgentEventType.Close; }
        }

        Object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
