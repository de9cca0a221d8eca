/*
 * Represents the state of an adapter whose link is down, which is also the state every agent
 * starts in. On LinkUp an active agent logs the start, begins an address request and moves to
 * AutoIPDoingState. An inactive agent records MaskedIPAddress and moves to SuspendedState.
 * Disabling the adapter moves the agent to AdapterLostState.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.AutoIP.Properties;

namespace Omron.Alranor.Modules.AutoIP
{
    internal class LinkDownState : AutoIpAgentStateBase
    {
        public LinkDownState(AutoIPAgentContext context)
            :base(context) {}

        public override void OnLinkUp()
        {
            base.OnLinkUp();

            if (this.mContext.Active)
            {
                AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPStart + Environment.NewLine +
                    this.mContext.GetAdapterInfo());
                // The request is started outside the lock and before the transition, so the worker
                // is already running when the Doing state becomes current.
                mContext.StartAddressRequest();
                lock (this.mContext.SyncRoot)
                {
                    this.mContext.MoveNextState(typeof(AutoIPDoingState).FullName);
                }
            }
            else
            {
                lock (this.mContext.SyncRoot)
                {
                    this.mContext.Error = AutoIpError.MaskedIPAddress;
                    this.mContext.MoveNextState(typeof(SuspendedState).FullName);
                }
            }
        }

        /// <summary>
        /// Nothing is running while the link is down, so suspend and resume complete the caller's
        /// async result at once.
        /// </summary>
        public override void OnSuspend(MessageAsyncResult async, AutoIpError err)
        {
            base.OnSuspend(async, err);
            async.OnCompleted();
        }

        public override void OnAdapterDisabled()
        {
            base.OnAdapterDisabled();
            lock (this.mContext.SyncRoot)
            {
                this.mContext.MoveNextState(typeof(AdapterLostState).FullName);
            }
        }

        public override void OnResume(MessageAsyncResult async)
        {
            base.OnResume(async);
            async.OnCompleted();
        }

        public override AutoIPState State
        {
            get 
            {
                return AutoIPState.LinkDown;
            }
        }
    }
}
