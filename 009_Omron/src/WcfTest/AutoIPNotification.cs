/*
 * Keeps one shared duplex WCF connection to the subscription endpoint and re-raises what arrives
 * on it as static events. Subscribe creates the callback context and the factory on first use. It
 * opens a new channel whenever none is open, then registers and increments a reference count.
 * Unsubscribe deregisters, decrements, and closes the channel once the count reaches zero. All of
 * this state is static and guarded by one lock. State changes arrive through NotificationCallback,
 * while the channel's Faulted and Closed transitions are passed on through OnFaulted and OnClosed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WcfTest {
    /// <summary>
    /// AutoIP サブスクリプションサービスにコネクションを張る、AutoIP の状態を通知する
    /// </summary>
    public class AutoIPNotification {

        #region Public Event
        /// <summary>
        /// 状態が変化した時に発生
        /// </summary>
        public static event EventHandler<Omron.Alranor.Modules.AutoIP.AutoIpStateChangeEventArgs> StateChange;
        /// <summary>
        /// サブスクリプションサービスとの通信が異常になった時に発生
        /// </summary>
        public static event EventHandler<EventArgs> Faulted;
        /// <summary>
        /// サブスクリプションサービスからのコネクションが切れた時に発生
        /// </summary>
        public static event EventHandler<EventArgs> Closed;
		#endregion

		/// <summary>
        /// サービスサブスクリプションサービスへ、状態通知の要求
        /// </summary>
        public static void Subscribe() {
            // Serializes with Unsubscribe so the proxy and the reference count change together.
            lock (mLock) {
                if (mContext == null)
                {
                    // The single callback instance in this context receives notifications for
                    // every channel the factory creates.
                    mContext = new InstanceContext(new NotificationCallback());
                }
                if (mFactory == null)
                {
                    mFactory = new DuplexChannelFactory<Omron.Alranor.Modules.AutoIP.IAutoIpSubscriptionService>(mContext, new Omron.Alranor.Modules.AutoIP.AutoIpWcfSetting().GetBinding());
                }
                // A closed or faulted channel is replaced rather than reused, and counting starts
                // over for the new channel.
                if (mProxy == null || ((IChannel)mProxy).State != CommunicationState.Opened)
                {
                    // 通知のサブスクリプション
                    EndpointAddress endpointAddress = new EndpointAddress(new Omron.Alranor.Modules.AutoIP.AutoIpWcfSetting().GetAddress("net.pipe://localhost/Omron.Alranor.Modules.AutoIP.Subscription/"));
                    // The new channel is opened with TimeSpan.MaxValue, so Open has no practical
                    // time limit. Its Faulted and Closed events are then forwarded.
                    mProxy = mFactory.CreateChannel(endpointAddress);
                    ((IChannel)mProxy).Open(TimeSpan.MaxValue);
                    // Faulted event の登録
                    ((IChannel)mProxy).Faulted += new EventHandler(OnFaulted);
                    // Closed event の登録
                    ((IChannel)mProxy).Closed += new EventHandler(OnClosed);
                    // 参照カウントは 0 に初期化される。
                    mReference = 0;
                }
                // 参照数は加算
                mProxy.Subscribe("");
                // Counts Subscribe calls on the current channel. For example, two Subscribe calls
                // give 2, so two Unsubscribe calls are needed before it closes.
                mReference++;
            }
        }
        /// <summary>
        /// AutoIP Service へ、状態通知の解除要求
        /// </summary>
        public static void Unsubscribe() {
            // Uses the same lock as Subscribe. If nothing was ever subscribed, the call does
            // nothing.
            lock (mLock) {
                if (mProxy != null)
                {
                    mProxy.Unsubscribe("");
                    // When the count goes from 1 to 0, the channel is closed but mProxy keeps the
                    // reference. The next Subscribe then sees a state other than Opened and builds
                    // a fresh channel.
                    mReference--;
                    // 参照が無くなったので、AutoIP Service からの切断要求
                    if (mReference == 0)
                    {
                        ((IChannel)mProxy).Close();
                    }
                }
            }
        }

        #region Private Fields and Method

        /// <summary>
        /// 排他制御用オジェクト
        /// </summary>
        static object mLock = new object();

        /// <summary>
        /// Created once and kept for the process, as is mFactory. Only mProxy is ever replaced.
        /// </summary>
        static InstanceContext mContext;
        static DuplexChannelFactory<Omron.Alranor.Modules.AutoIP.IAutoIpSubscriptionService> mFactory;
        static Omron.Alranor.Modules.AutoIP.IAutoIpSubscriptionService mProxy;

        // 参照カウント
        private static int mReference;

        /// <summary>
        /// AutoIP Subscriber サービスから Faulted event が通知された時の event hndler
        /// </summary>
        private static void OnFaulted(object sender, EventArgs args) {
            // The sender passed on is the WCF channel that faulted, not this class.
            if (Faulted != null) {
                Faulted(sender, args);
            }
        }
        /// <summary>
        /// AutoIP Subscriber サービスから Closed event が通知された時の event hndler
        /// </summary>
        private static void OnClosed(object sender, EventArgs args) {
            // Raised both for the close in Unsubscribe and for any other close of the channel.
            if (Closed != null) {
                Closed(sender, args);
            }
        }

		/// <summary>
		/// Event 平蔵のため、Callback クラスを定義
		/// </summary>
		internal class NotificationCallback : Omron.Alranor.Modules.AutoIP.IAutoIpEvents {
            /// <summary>
            /// AutoIP サービス側から通知が来た時に呼ばれる
            /// </summary>
            /// <param name="id">AutoIP Agent ID</param>
            /// <param name="before">変化前状態</param>
            /// <param name="after">変化後状態</param>
            public void OnMoveNextState(string id, Omron.Alranor.Modules.AutoIP.AutoIPState before, Omron.Alranor.Modules.AutoIP.AutoIPState after) {
                // The handler is copied to a local first, so a handler removed on another thread
                // between the null test and the call cannot leave a null delegate to invoke. The
                // sender is the callback instance.
                EventHandler<Omron.Alranor.Modules.AutoIP.AutoIpStateChangeEventArgs> handler = StateChange;
                if (handler != null) {
                    handler(this, new Omron.Alranor.Modules.AutoIP.AutoIpStateChangeEventArgs(id, before, after));
                }
            }
        }
        #endregion
    }
}
