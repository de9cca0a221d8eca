/*
 * Extends AutoIPDoneState to hold the address during a link-down grace period. A further link-down
 * notice is ignored, LinkUp returns the agent to AutoIPDoneState, and Suspend goes through the
 * base helper with LinkDownState as its target. State reports Moratorium.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    internal class AutoIPMoratriumState : AutoIPDoneState
    {
        public AutoIPMoratriumState(AutoIPAgentContext context)
            : base(context) { }

        /// <summary>
        /// Overriding this with an empty body keeps a repeated link-down notice from restarting the
        /// grace period.
        /// </summary>
        public override void OnLinkDownMoratrium()
        {
            //何もしない
        }

        public override void OnLinkUp()
        {
            base.OnLinkUp();

            lock (this.mContext.SyncRoot)
            {
                this.mContext.MoveNextState(typeof(AutoIPDoneState).FullName);
            }
        }

        public override void OnSuspend(MessageAsyncResult async, AutoIpError err)
        {
            this.OnSuspend(async, typeof(LinkDownState), err);
        }

        public override AutoIPState State
        {
            get { return AutoIPState.Moratorium; }
        }
    }
}
