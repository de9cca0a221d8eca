/*
 * Carries a RasFailed event as an asynchronous message built on a fresh MessageAsyncResult with
 * null arguments, wrapping the non-null failure object as its only argument.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public class RasFailedMessage : AsyncMessageBase, IMessage
    {
        private object[] args;

        public RasFailedMessage( object args )
            : base( new MessageAsyncResult( null, null ) )
        {
            if ( args == null ) { throw new ArgumentNullException( "args" ); }

            this.args = new object[] { args };
        }

        int IMessage.EventType
        {
            get { return (int)PppEventType.RasFailed; }
        }

        object[] IMessage.Args
        {
            get { return this.args; }
        }
    }
}
