using System;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Represents the Serial notification.
    /// </summary>
    public class SerialNotification
    {
        /// <summary>
        /// Notification callback class.
        /// </summary>
        internal class NotificationCallback : ISerialEvents
        {
            /// <summary>
            /// Raises the StatusChange event.
            /// </summary>
            /// <param name="args">A System.EventArgs containing the event data.</param>
            public void OnStatusChange(SerialEventArgs args)
            {
                try
                {
                    // This is the static event of the outer class, so every subscriber in the
                    // process gets every status change.
                    EventHandler<SerialEventArgs> handler = StatusChange;
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }
                catch (Exception exception)
                {
                    // A handler's exception is traced and not thrown back into the WCF callback
                    // dispatch, so the channel stays usable.
                    System.Diagnostics.Trace.TraceError(exception.ToString());
                }
            }

            /// <summary>
            ///  KeepAliveCallback method to make sure client channel Subscribed.
            /// </summary>
            public void KeepAlive()
            {
            }
        }

        #region Event

        /// <summary>
        /// Occurrence notification event for event 'Status Changed'.
        /// </summary>
        public static event EventHandler<SerialEventArgs> StatusChange;

        /// <summary>
        /// Occurred notification event for event 'Faulted'.
        /// </summary>
        public static event EventHandler<EventArgs> Faulted;

        /// <summary>
        /// Occurred notification event for event 'Closed'.
        /// </summary>
        public static event EventHandler<EventArgs> Closed;

        #endregion

        #region Method

        /// <summary>
        /// Sets a subscription to Serial service.
        /// </summary>
        /// <exception cref="SerialException">
        /// A failure has occurred while setting subscription.
        /// </exception>
        public static void Subscribe()
        {
            try
            {
                lock (mLock)
                {
                    // Only the first call while started subscribes, so mReference never goes above
                    // 1 between restarts.
                    if (!isStart)
                    {
                        if (SerialNotification.mContext == null)
                        {
                            SerialNotification.mContext = new InstanceContext(new NotificationCallback());
                        }

                        if (mFactory == null)
                        {
                            mFactory = new DuplexChannelFactory<ISerialSubscriptionService>(mContext, ChannelHelper.Setting.GetBinding());
                        }

                        // A faulted or closed proxy is rebuilt, and the reference count is reset
                        // to match the new channel.
                        if (mProxy == null || ((ICommunicationObject)mProxy).State != CommunicationState.Opened)
                        {
                            EndpointAddress p = new EndpointAddress(ChannelHelper.Setting.GetAddress(SerialWcfSetting.SubscriptionEndPoint));

                            mProxy = mFactory.CreateChannel(p);

                            // A timeout of MaxValue makes the open wait as long as it takes for
                            // the service to answer.
                            ((ICommunicationObject)mProxy).Open(TimeSpan.MaxValue);

                            ((ICommunicationObject)mProxy).Faulted += new EventHandler(OnFaulted);

                            ((ICommunicationObject)mProxy).Closed += new EventHandler(OnClosed);

                            mReference = 0;
                        }

                        mProxy.Subscribe(string.Empty);

                        mReference++;

                        isStart = true;
                    }
                }
            }
            catch (Exception exception)
            {
                throw new SerialException(0, 771, Properties.Resources.IDS_E_SubscriptionServiceError, exception);
            }
        }

        /// <summary>
        /// Removes a subscription to Serial service.
        /// </summary>
        /// <exception cref="SerialException">
        /// A failure has occurred while removing subscription.
        /// </exception>
        public static void Unsubscribe()
        {
            try
            {
                lock (mLock)
                {
                    // Calling this before Subscribe has ever run throws, because mProxy is still
                    // null, and the error is wrapped as code 771.
                    mProxy.Unsubscribe(string.Empty);
                    mReference--;

                    // The channel is closed only when the count returns to zero. That raises
                    // Closed, which clears isStart again if anyone is listening.
                    if (mReference == 0)
                    {
                        isStart = false;
                        // Abort: under Mono a duplex channel's Close times out.
                        ((ICommunicationObject)mProxy).Abort();
                    }
                }
            }
            catch (Exception exception)
            {
                throw new SerialException(0, 771, Properties.Resources.IDS_E_SubscriptionServiceError, exception);
            }
        }

        /// <summary>
        /// Raises the Faulted event.
        /// </summary>
        private static void OnFaulted(object sender, EventArgs args)
        {
            try
            {
                // isStart is cleared whether or not a handler is attached, so a later Subscribe
                // rebuilds the faulted channel.
                isStart = false;

                if (Faulted != null)
                {
                    Faulted(sender, args);
                }
            }
            catch (Exception exception)
            {
                throw new SerialException(0, 771, Properties.Resources.IDS_E_SubscriptionServiceError, exception);
            }
        }

        /// <summary>
        /// Raises the Closed event.
        /// </summary>
        private static void OnClosed(object sender, EventArgs args)
        {
            try
            {
                isStart = false;

                if (Closed != null)
                {
                    Closed(sender, args);
                }
            }
            catch (Exception exception)
            {
                throw new SerialException(0, 771, Properties.Resources.IDS_E_SubscriptionServiceError, exception);
            }
        }

        #endregion

        #region Field

        /// <summary>
        /// Instance Context for this proxy
        /// </summary>
        private static InstanceContext mContext;

        /// <summary>
        /// DuplexChannelFactory for this proxy.
        /// </summary>
        private static DuplexChannelFactory<ISerialSubscriptionService> mFactory;

        /// <summary>
        /// Proxy for this class.
        /// </summary>
        private static ISerialSubscriptionService mProxy;

        /// <summary>EH lock object</summary>
        private static readonly object mLock = new object();

        /// <summary>Subscription started flag</summary>
        private static bool isStart = false;

        /// <summary>References count</summary>
        private static int mReference = 0;

        #endregion
    }
}
