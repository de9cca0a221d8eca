/*
 * Gives every PPP agent state a shared context and no-op handlers for each agent event, so a
 * concrete state overrides only the events it reacts to. State and StateName throw
 * NotImplementedException unless overridden, and Name forwards to StateName, so a state must
 * override StateName before Name is read.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    public abstract class PppAgentStateBase : IPppAgentState
    {
        protected PppAgentContextBase context;

        public PppAgentStateBase( PppAgentContextBase context )
        {
            if ( context == null) { throw new ArgumentNullException( "context" ); }
            this.context = context;
        }

        /// <summary>
        /// Must be overridden: PppAgentBase.Status casts the current state to this type and reads
        /// this property.
        /// </summary>
        public virtual PppAgentStatus State
        {
            get { throw new NotImplementedException(); }
        }

        public virtual string StateName
        {
            get { throw new NotImplementedException(); }
        }

        public virtual void OnUninstalled()
        {
            // implemented in subclass
        }

        public virtual void OnDeviceDisconnected()
        {
            // implemented in subclass
        } 

        public virtual void OnRasConnectionAccepted()
        {
            // implemented in subclass
        }

        public virtual void OnRasConnectionRejected()
        {
            // implemented in subclass
        }

        public virtual void OnApiRasConnect()
        {
            // implemented in subclass
        }

        public virtual void OnApiRasDisconnect()
        {
            // implemented in subclass
        }

        public virtual void OnRasConnected()
        {
            // implemented in subclass
        }

        public virtual void OnRasDisconnected()
        {
            // implemented in subclass
        } 

        public virtual void OnRasFailed( object args )
        {
            // implemented in subclass
        }

        public string Name
        {
            get { return StateName; }
        }
    }
}
