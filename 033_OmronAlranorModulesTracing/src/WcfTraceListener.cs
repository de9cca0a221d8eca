/*
 * Forwards trace events to a named-pipe WCF service implementing ITraceService, but only while a
 * global named event for the endpoint is set. Settings arrive through Attributes after
 * construction, so they are read on the first trace, which also opens or creates that event. Sends
 * go through one channel factory and proxy shared by all instances under a static lock; the proxy
 * is rebuilt whenever it is not open, after an optional KeepAlive probe. Failures while sending
 * are caught and dropped, so tracing does not throw to the caller.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Security.AccessControl;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// WCF Trace Listener class
    /// </summary>
    public class WcfTraceListener : TraceListener
    {
        /// <summary>
        /// Static, like the factory and proxy it guards, so all instances serialize their sends.
        /// </summary>
        private static object mSync = new object();
        private string mEndPoint = @"net.pipe://localhost/Omron.Alranor.Tracing/";
        /// <summary>
        /// Manual-reset event named Global\ plus the endpoint; messages are sent only while it is
        /// set.
        /// </summary>
        private EventWaitHandle mSignal;
        private bool mKeepAlive;
        private bool mAttributesLoaded;

        /// <summary>
        /// Shared by all instances; the proxy points at whichever endpoint was used when it was
        /// last created.
        /// </summary>
        private static ChannelFactory<ITraceService> mFactory;
        private static ITraceService mProxy;

        /// <summary>
        /// WcfTraceListener initializer
        /// </summary>
        public WcfTraceListener()
            : base()
        {
        }

        /// <summary>
        /// WcfTraceListener initializer
        /// </summary>
        /// <param name="name">name</param>
        public WcfTraceListener(string name)
            : base(name)
        {
        }

        #region Override

        /// <summary>
        /// Write message
        /// </summary>
        /// <param name="message">message</param>
        public override void Write(string message)
        {
            // Plain text writes are sent as Information with id 0 and source "Unknown".
            WcfTraceData(new TraceEventCache(), "Unknown", TraceEventType.Information, 0, message);
        }

        /// <summary>
        /// Write Line
        /// </summary>
        /// <param name="message">message</param>
        public override void WriteLine(string message)
        {
            WcfTraceData(new TraceEventCache(), "Unknown", TraceEventType.Information, 0, message);
        }

        /// <summary>
        /// Declaring these lets TraceListener accept endPoint and keepAlive as configuration
        /// attributes.
        /// </summary>
        protected override string [] GetSupportedAttributes()
        {
            return new string []
            {
                "endPoint",
                "keepAlive"
            };
        }

        private void LoadAttributes()
        {
            mAttributesLoaded = true;

            if (Attributes.ContainsKey("endPoint"))
            {
                mEndPoint = Attributes["endPoint"];
            }

            if (Attributes.ContainsKey("keepAlive"))
            {
                // An unparsable value leaves keepAlive false, since TryParse sets its output to
                // false on failure.
                bool.TryParse(Attributes["keepAlive"], out mKeepAlive);
            }

            Filter = base.Filter;

            try
            {
                // The Global\ prefix puts the event in the global namespace so separate sessions
                // share it; opening asks only for Modify and Synchronize rights.
                mSignal = EventWaitHandle.OpenExisting(@"Global\" + mEndPoint, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
            }
            catch
            {
                // Any failure to open, whether absent or denied, creates the event unset, so
                // nothing is sent until another party sets it.
                mSignal = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + mEndPoint);
                
                EventWaitHandleSecurity eventsecurity = new EventWaitHandleSecurity();
                // The event grants Modify and Synchronize to the Everyone group so processes under
                // other accounts can set or wait on it.
                EventWaitHandleAccessRule eventrule = new EventWaitHandleAccessRule("Everyone"
                    , EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                eventsecurity.AddAccessRule(eventrule);
                mSignal.SetAccessControl(eventsecurity);
            }
        }

        /// <summary>
        /// WCF TraceData
        /// </summary>
        /// <param name="eventCache">
        /// <see cref="System.Diagnostics.TraceEventCache"/>
        /// </param>
        /// <param name="source">Source</param>
        /// <param name="eventType">
        /// <see cref="System.Diagnostics.TraceEventType"/>
        /// </param>
        /// <param name="id">Trace code</param>
        /// <param name="data">Message</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            WcfTraceData(eventCache, source, eventType, id, data);
        }

        #endregion

        private void WcfTraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // Attributes load once; a failure resets the flag and drops this message, so the next
            // call retries.
            if (!mAttributesLoaded)
            {
                try
                {
                    LoadAttributes();
                    mAttributesLoaded = true;
                }
                catch
                {
                    mAttributesLoaded = false;
                    return;
                }
            }
            
            try
            {
                // WaitOne(0) tests the event without blocking; when it is unset the message is
                // discarded, not queued.
                if (mSignal.WaitOne(0))
                {
                    lock (mSync)
                    {
                        ITraceService proxy = GetChannel();
                        if (proxy != null)
                        {
                            // The operation is one-way, so the call does not wait for a reply from
                            // the service.
                            proxy.TraceData(new EventCache(eventCache), source, eventType, id, data);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private ITraceService GetChannel()
        {
            // Created on the first send with default NetNamedPipeBinding settings; only reached
            // while holding mSync.
            if (mFactory == null)
            {
                mFactory = new ChannelFactory<ITraceService>(new NetNamedPipeBinding());
            }

            // With keepAlive on, an open proxy is probed first; a failed probe aborts it so the
            // block below builds a new one.
            if ((mProxy != null) && (((IChannel)mProxy).State == CommunicationState.Opened) && mKeepAlive)
            {
                try
                {
                    mProxy.KeepAlive();
                }
                catch
                {
                    ((IChannel)mProxy).Abort();
                    mProxy = null;
                }
            }

            // A proxy that is closed, faulted or not yet open is aborted and replaced; Open uses
            // an infinite timeout, so this waits, holding the lock, until the pipe connects or
            // fails.
            if ((mProxy == null) || (((IChannel)mProxy).State != CommunicationState.Opened))
            {
                if (mProxy != null)
                {
                    ((IChannel)mProxy).Abort();
                }
                EndpointAddress endPoint = new EndpointAddress(mEndPoint);
                mProxy = mFactory.CreateChannel(endPoint);
                ((IChannel)mProxy).Open(TimeSpan.MaxValue);
                ((IChannel)mProxy).Faulted += new EventHandler(WcfTraceListener_Faulted);
            }

            return mProxy;
        }

        /// <summary>
        /// The Faulted event is wired to this handler, so it aborts the channel and then closes it.
        /// </summary>
        private void WcfTraceListener_Faulted(object sender, EventArgs e)
        {
            // After this runs the channel is no longer Opened, so the next GetChannel call
            // replaces it.
            IChannel channel = sender as IChannel;
            if (channel != null)
            {
                channel.Abort();
                channel.Close();
            }
        }
    }
}
