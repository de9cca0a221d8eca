/*
 * Media sensing of one adapter: each Update reads the adapter's live status and hands it to the
 * current media-sense state (missing: OnDisabled, Up: OnLinkUp, otherwise OnLinkDown), which posts
 * the agent its LinkUp, LinkDown or AdapterDisabled message and moves on. It starts in the link-down
 * state, as the agent does.
 */
using System;
using System.Net.NetworkInformation;

namespace Omron.Alranor.Modules.AutoIP
{
    public class MediaSense
    {
        private MediaSenseContext mContext;

        public MediaSense(AutoIPAgent agent, NetworkInterface nic)
        {
            mContext = new MediaSenseContext(agent, nic);
        }

        public void Update()
        {
            mContext.Update();
        }
    }

    public class MediaSenseContext
    {
        private AutoIPAgent mAgent;
        private NetworkInterface mNic;
        private MediaSenseStateBase mState;

        public MediaSenseContext(AutoIPAgent agent, NetworkInterface nic)
        {
            mAgent = agent;
            mNic = nic;
            mState = new LinkDownMediaSenseState(this);
        }

        public AutoIPAgent Agent
        {
            get { return mAgent; }
        }

        public void MoveNextState(Type stateType)
        {
            mState = (MediaSenseStateBase)Activator.CreateInstance(stateType, this);
            mState.Initialize();
        }

        public string GetMediaInfo()
        {
            return mNic.Name + Environment.NewLine + mNic.Description + Environment.NewLine + mNic.Id;
        }

        internal void Update()
        {
            NetworkInterface current = null;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.Id == mAgent.Id)
                {
                    current = nic;
                }
            }
            if (current == null)
            {
                mState.OnDisabled();
            }
            else if (current.OperationalStatus == OperationalStatus.Up)
            {
                mState.OnLinkUp();
            }
            else
            {
                mState.OnLinkDown();
            }
        }
    }

    /// <summary>
    /// The link went down while up: the agent keeps its address until the link has stayed down for
    /// LinkDownMoratrium ms. Link-up and a lost adapter are handled as in the link-down state.
    /// </summary>
    class LinkDownMoratriumMediaSenseState : LinkDownMediaSenseState
    {
        private DateTime mSince = DateTime.UtcNow;

        public LinkDownMoratriumMediaSenseState(MediaSenseContext context)
            : base(context)
        {
        }

        public override void OnLinkDown()
        {
            base.OnLinkDown();
            if ((DateTime.UtcNow - mSince).TotalMilliseconds >= ServiceInfo.Setting.LinkDownMoratrium)
            {
                PostMessage(new LinkDownMessage(false));
                Context.MoveNextState(typeof(LinkDownMediaSenseState));
            }
        }
    }
}
