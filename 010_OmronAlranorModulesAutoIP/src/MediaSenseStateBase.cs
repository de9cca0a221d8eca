/*
 * Base for media-sense states. It holds a MediaSenseContext whose Agent receives posted messages.
 * Its default link and disable handlers only trace the agent's Id. Its event-log writers join a
 * resource message with the context's media info.
 */
using System;
using System.Net.NetworkInformation;

using Omron.Alranor.Modules.Tracing.CustomTrace;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.AutoIP.Properties;

namespace Omron.Alranor.Modules.AutoIP
{
    public class MediaSenseStateBase
    {
        private MediaSenseContext mContext;

        public MediaSenseStateBase(MediaSenseContext context)
        {
            mContext = context;
        }

        /// <summary>
        /// Exceptions from posting are caught and logged as a warning with the agent's Id instead
        /// of reaching the caller; the message is then lost.
        /// </summary>
        protected void PostMessage(IMessage msg)
        {
            try
            {
                mContext.Agent.PostMessage(msg);
            }
            catch
            {
                AutoIpLogger.ServiceTrace.TraceWarning("MediaSense can't post message. ID is " + mContext.Agent.Id);
            }
        }

        public MediaSenseContext Context
        {
            get
            {
                return mContext;
            }
        }

        /// <summary>
        /// The defaults only trace; subclasses override them to react to link and adapter changes.
        /// </summary>
        public virtual void OnLinkDown()
        {
            AutoIpLogger.ServiceTrace.Trace("MediaSense.OnLinkDown() " + mContext.Agent.Id);
        }
        public virtual void OnLinkUp()
        {
            AutoIpLogger.ServiceTrace.Trace("MediaSense.OnLinkUp() " + mContext.Agent.Id);
        }
        public virtual void OnDisabled()
        {
            AutoIpLogger.ServiceTrace.Trace("MediaSense.OnDisabled() " + mContext.Agent.Id);
        }
        /// <summary>
        /// Empty hook; the base needs no setup.
        /// </summary>
        public virtual void Initialize()
        {
        }


        public void TraceLinkUp()
        {
            AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPLinkUp + Environment.NewLine + mContext.GetMediaInfo());
        }

        public void TraceLinkDown()
        {
            AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPLinkDown + Environment.NewLine + mContext.GetMediaInfo());
        }

        public void TraceAdapterDisabled()
        {
            AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPAdapterLost + Environment.NewLine + mContext.GetMediaInfo());
        }
    }
}
