/*
 * Forms the PPP-specific base of an agent: it routes the RAS connection's negotiate, connected,
 * disconnected and failed callbacks into overridable methods and exposes the context's error,
 * status, name, group, connection and target device through IPppAgent. ConnectAsyncResult is read
 * and written under the context's SyncRoot. Disposal also disconnects the RAS connection, and the
 * explicit IPppAgent members forward thread control and message posting to AgentBase.
 */
using System;
using System.Threading;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.Device;

namespace Omron.Alranor.Modules.Ppp
{
    public abstract class PppAgentBase : AgentBase<IPppAgentState>, IPppAgent
    {
        public PppAgentBase( AgentContextBase<IPppAgentState> context )
            : base( context )
        {
            // The base constructor has already run with this context, so this check guards the
            // callback wiring below rather than the base call.
            if ( context == null ) { throw new ArgumentNullException( "context" ); }

            this.Context.Ras.RasNegotiateCallback = new RasCallbackEevent( this.RasNegotiateCallback );
            this.Context.Ras.RasConnectedCallback = new RasCallbackEevent( this.RasConnectedCallback );
            this.Context.Ras.RasDisconnectedCallback = new RasCallbackEevent( this.RasDisconnectedCallback );
            this.Context.Ras.RasFailedCallback = new RasCallbackEevent( this.RasFailedCallback );
        }

        /// <summary>
        /// Casts the base context on every access; a context that is not a PppAgentContextBase
        /// makes each member using it throw InvalidCastException.
        /// </summary>
        private PppAgentContextBase Context
        {
            get { return (PppAgentContextBase)base.mContext; }
        }

        #region IPppAgent é¿ëï
        public PppException Error 
        {
            get { return this.Context.Error; }
        }
      
        public PppAgentStatus Status
        {
            // Reads the state through a cast to PppAgentStateBase, whose State throws unless the
            // concrete state overrides it.
            get { return ( (PppAgentStateBase)this.Context.CurrentState ).State; }
        }

        public string AgentName
        {
            get { return this.Context.AgentName; }
        }

        public string Group
        {
            get { return this.Context.Group; }
        }

        public IRasConnection RasConn
        {
            get { return this.Context.Ras; }
        }

        public IUsbDevice TargetDevice
        {
            get { return this.Context.TargetDevice; }
        }

        public MessageAsyncResult ConnectAsyncResult
        {
            get
            {
                MessageAsyncResult rtn;
                // Both accessors take the context's SyncRoot, so they serialize with any other
                // code locking that object.
                lock ( base.mContext.SyncRoot ) { rtn = this.Context.ConnectAsyncResult; }
                return rtn;
            }
            set
            {
                lock ( base.mContext.SyncRoot ) { this.Context.ConnectAsyncResult = value; }
            }
        }
        #endregion

        #region RasCallbackEvent

        protected virtual void RasNegotiateCallback( RasCallbackArgs args )
        {
            // implemented in subclass
        }

        protected virtual void RasConnectedCallback( RasCallbackArgs args )
        {
            // implemented in subclass
        }

        protected virtual void RasDisconnectedCallback( RasCallbackArgs args )
        {
            // implemented in subclass
        }

         protected virtual void RasFailedCallback( RasCallbackArgs args )
        {
            // implemented in subclass
        }
        #endregion

         #region IDisposable ÉÅÉìÉoÇÃé¿ëï

        /// <summary>
        /// The bool overload runs the base bool dispose and then this type's parameterless Dispose,
        /// which runs the base Dispose and disconnects RAS.
        /// </summary>
        public override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
            this.Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            this.Context.Ras.Disconnect();
        }
        #endregion

        #region  explicit interface implement
        ManualResetEvent IPppAgent.TerminateEvent { get { return base.TerminateEvent; } }
        ThreadState IPppAgent.ThreadState { get { return base.ThreadState; } }
        void IPppAgent.Start() { base.Start(); }
        void IPppAgent.PostMessage( IMessage a ) { base.PostMessage( a ); }
        void IPppAgent.Stop() { base.Stop(); }
        void IPppAgent.Abort() { base.Abort(); }
        #endregion
    }
}
