using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPP notification
    /// </summary>
    public class PppNotification
    {
        #region Private variables

        /// <summary>UserLockObject</summary>
        private static object mLock = new object();

        /// <summary>The flag whether it started</summary>
        private static bool isStart = false;

        #endregion

        #region Public events

        /// <summary>Event notifying the PPP object status has changed</summary>
        public static event EventHandler<PppEventArgs> StatusChange;

        /// <summary>Event notified when Service Faulted</summary>
        public static event EventHandler<EventArgs> Faulted;

        /// <summary>Event notified when a Service is closed. For example, when service stopped, the event will be signalled.</summary>
        public static event EventHandler<EventArgs> Closed;

        #endregion

        #region Private static properties

        /// <summary>InstaceContext </summary>
        private static InstanceContext mContext;

        /// <summary>DuplexChannelFactory</summary>
        private static DuplexChannelFactory<IPppSubscriptionService> mFactory;

        /// <summary>Proxy</summary>
        private static IPppSubscriptionService mProxy;

        /// <summary>Reference count</summary>
        private static int mReference;

        #endregion

        #region Public static methods

        /// <summary>
        /// Subscribes a PPP notification
        /// </summary>
        public static void Subscribe()
        {
            try
            {
                lock (mLock)
                {
                    // Only the first call while not started does any work; later calls return
                    // without touching the proxy or the count until a fault, close or the last
                    // unsubscribe clears the flag.
                    if (!isStart)
                    {
                        // Create callback using InstanceContext.
                        if (mContext == null)
                        {
                            // The callback object receives the service's notifications over the
                            // duplex channel and is kept for the life of the process.
                            mContext = new InstanceContext(new NotificationCallback());
                        }

                        // Create communication objects.  
                        if (mFactory == null)
                        {
                            mFactory = new DuplexChannelFactory<IPppSubscriptionService>(mContext, new PppWcfSetting().GetBinding());
                        }

                        // A proxy that exists but is not Opened (closed or faulted) is replaced
                        // with a fresh channel rather than reused.
                        if ((null == mProxy) || (((IChannel)mProxy).State != CommunicationState.Opened))
                        {
                            EndpointAddress address = new EndpointAddress(new PppWcfSetting().GetAddress(PppWcfSetting.SubscriptionEndPoint));
                            mProxy = mFactory.CreateChannel(address);
                            ((IChannel)mProxy).Open(TimeSpan.MaxValue);
                            ((IClientChannel)mProxy).Faulted += new EventHandler(OnFaulted);
                            ((IClientChannel)mProxy).Closed += new EventHandler(OnClosed);

                            // The count restarts at zero with each new channel, so counts held
                            // against an earlier channel are dropped.
                            mReference = 0;
                        }

                        // Start subscription.
                        mProxy.Subscribe(string.Empty);
                        // Because the isStart guard admits only one subscribe per channel, this
                        // count is normally 1 after the call.
                        mReference++;

                        isStart = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from opening the channel or the service call, is
                // rethrown as subscription error 771 with the original as inner exception.
                throw new PppException(
                    (uint)SubCode.Service,
                    (uint)ServiceError.SubscriptionService,
                    Resources.IDS_E_SubscriptionServiceError,
                    ex);
            }
        }


        /// <summary>
        /// Unsubscribes a PPP notification
        /// </summary>
        /// <remarks>Call this function when finished getting notification</remarks>
        public static void Unsubscribe()
        {
            try
            {
                lock (mLock)
                {
                    // Calling this before any Subscribe leaves mProxy null; the resulting
                    // exception is wrapped as error 771.
                    mProxy.Unsubscribe(string.Empty);
                    mReference--;

                    // The channel is closed only when the count reaches exactly zero; an extra
                    // Unsubscribe drives it negative and the channel stays open.
                    if (mReference == 0)
                    {
                        isStart = false;
                        ((IChannel)mProxy).Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new PppException(
                    (uint)SubCode.Service,
                    (uint)ServiceError.SubscriptionService,
                    Resources.IDS_E_SubscriptionServiceError,
                    ex);
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Handles the Faulted event of the Channel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private static void OnFaulted(object sender, EventArgs args)
        {
            try
            {
                // isStart is cleared whether or not a handler is attached, so a later Subscribe
                // reconnects.
                isStart = false;
                if (Faulted != null)
                {
                    // Raised on the channel's thread with the channel as sender, not a
                    // PppNotification instance.
                    Faulted(sender, args);
                }
            }
            catch (Exception ex)
            {
                throw new PppException(
                    (uint)SubCode.Service,
                    (uint)ServiceError.SubscriptionService,
                    Resources.IDS_E_SubscriptionServiceError,
                    ex);
            }
        }

        /// <summary>
        /// Handles the Closed event of the Channel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private static void OnClosed(object sender, EventArgs args)
        {
            try
            {
                // Same rule as for faults.
                isStart = false;
                if (Closed != null)
                {
                    Closed(sender, args);
                }
            }
            catch (Exception ex)
            {
                throw new PppException(
                    (uint)SubCode.Service,
                    (uint)ServiceError.SubscriptionService,
                    Resources.IDS_E_SubscriptionServiceError,
                    ex);
            }
        }

        #endregion

        /// <summary>Callback interface for PPP service</summary>
        internal class NotificationCallback : IPppEvents
        {
            /// <summary>KeepAlive</summary>
            public void KeepAlive()
            {
            }

            /// <summary>
            /// Called when the mPPP object status has changed.
            /// </summary>
            /// <param name="args">The pppStatus argument.</param>
            public void OnStatusChange(PppEventArgs args)
            {
                try
                {
                    EventHandler<PppEventArgs> handler = StatusChange;
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }
                catch (Exception ex)
                {
                    // A handler's exception is traced and not thrown back into the WCF callback
                    // dispatch, so the channel stays usable.
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }
        }
    }
}
