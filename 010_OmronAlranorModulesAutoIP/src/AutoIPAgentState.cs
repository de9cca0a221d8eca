/*
 * Implements the states of the AutoIP agent: an abstract base whose event handlers, by default,
 * only trace, and the state used once an address has been assigned. Every handler reads and
 * changes a shared AutoIPAgentContext, which holds the address, the DHCP flag, the error code and
 * the current state. Transitions go through MoveNextState with the full type name of the next
 * state. In the done state, each transition is made while holding the context's SyncRoot, together
 * with the address change it belongs to. Suspend and resume requests end by completing the
 * MessageAsyncResult they were given.
 */
using System;
using System.Net;
using System.ServiceModel;

using Omron.Alranor.Modules.Tracing.CustomTrace;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.AutoIP.Properties;

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// ExtNetManager AutoIP のState基底クラス
    /// </summary>
    abstract class AutoIpAgentStateBase : IAutoIPAgentState
    {
        /// <summary>
        /// Set once by the constructor; every state reads and changes the agent's address, DHCP
        /// flag, error and current state through it.
        /// </summary>
        protected AutoIPAgentContext mContext;

        public AutoIpAgentStateBase(AutoIPAgentContext context)
        {
            mContext = context;
        }

        /// <summary>
        /// Each state returns its enum value here, and the default handlers put it in front of each
        /// trace, e.g. "AUTOIP_DONE.OnLinkUp".
        /// </summary>
        public abstract AutoIPState State
        {
            get;
        }

        /// <summary>
        /// The default handlers below only write a trace line; a state that must react to an event
        /// overrides the handler.
        /// </summary>
        public virtual void OnLinkUp()
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnLinkUp", State));
        }

        public virtual void OnLinkDown(bool isMoratrium)
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnLinkDown", State));
        }

        /// <summary>
        /// Stores the new DHCP flag in the context and logs only when the flag actually flips. The
        /// old value is read first because the assignment overwrites it. The ipAddresses argument
        /// is not used at this level.
        /// </summary>
        public virtual void OnAddressChange(Boolean dhcpEnabled, String[] ipAddresses)
        {
            bool oldDhcp = mContext.DhcpEnabled;

            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnAddressChange", State));
            mContext.DhcpEnabled = dhcpEnabled;

            if (!oldDhcp)
            {
                if (dhcpEnabled)
                {
                    AutoIpLogger.AgentTrace.TraceInformation("Change to DHCP  : " + mContext.GetAdapterInfo());
                }
            }
            else
            {
                if (!dhcpEnabled)
                {
                    AutoIpLogger.AgentTrace.TraceInformation("Change to Manual IP  : " + mContext.GetAdapterInfo());
                }
            }
        }

        public virtual void OnAdapterDisabled()
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnAdapterDisabled", State));
        }

        public virtual void OnAutoIPSuccess(IPAddress address)
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnAutoIPSuccess", State));
        }

        public virtual void OnAutoIPFailed(AutoIpError err)
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnAutoIPFailed", State));
        }

        public virtual void OnSuspend(MessageAsyncResult async , AutoIpError err)
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnSuspend", State));
        }
        public virtual void OnResume(MessageAsyncResult async)
        {
            AutoIpLogger.AgentTrace.Trace(String.Format("{0}.OnResume", State));
        }

        /// <summary>
        /// Full type name, the same form of string that the MoveNextState calls in this file pass.
        /// </summary>
        public String Name
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Nothing to release at this level; overrides call it before their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
   

    /// <summary>Autoip処理完了後の状態を処理するクラス。</summary>
    class AutoIPDoneState : AutoIpAgentStateBase, IAutoIPAgentState
    {
        /// <summary>コンストラクタ。各フィールドを初期化する</summary>
        public AutoIPDoneState(AutoIPAgentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// oldDhcp must be read before the base call, which overwrites mContext.DhcpEnabled. When
        /// the Windows major version is 6 or higher, the reported address list is checked and the
        /// DHCP flag is ignored. On older versions the address is re-added only when DHCP goes from
        /// off to on (old false, new true).
        /// </summary>
        public override void OnAddressChange(Boolean dhcpEnabled, string[] ipAddresses)
        {
            bool oldDhcp = mContext.DhcpEnabled;
            base.OnAddressChange(dhcpEnabled, ipAddresses);
            OperatingSystem osInfo = Environment.OSVersion;
            if (osInfo.Version.Major >= 6)
            {
                OnAddressChangeVista(ipAddresses);
                return;
            }
           
            if (!oldDhcp)
            {
                if (dhcpEnabled)
                {
                    OnAddressChangeXP();
                }
            }
        }

        /// <summary>
        /// Re-adds the agent's address when the reported list no longer contains it. The match is
        /// an exact comparison against the text of IPAddress.ToString(), so an empty list always
        /// leads to a re-add.
        /// </summary>
        void OnAddressChangeVista(String[] ipAddresses)
        {
            string strNetworkAdd = mContext.IPAddress.ToString();
            foreach (String address in ipAddresses)
            {
                if (strNetworkAdd == address)
                {
                    return;
                }
            }
            // The lock keeps the re-add and any move to SuspendedState together, with respect to
            // other code that takes SyncRoot.
            lock (mContext.SyncRoot)
            {
                try
                {
                    mContext.AddIPAddress(mContext.IPAddress);
                    AutoIpLogger.EventLogTrace.TraceInformation(string.Format(Resources.AgentLostIPAddress, mContext.IPAddress.ToString())
                                + Environment.NewLine
                                + mContext.GetAdapterInfo());
                    AutoIpLogger.AgentTrace.TraceInformation("Success AddIPAddress() : " + mContext.IPAddress); ;
                }
                catch (IPDuplicateException ex)
                {
                    // A duplicate address is only logged here; the state stays AUTOIP_DONE and
                    // nothing is retried.
                    AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() [IP_DUPLICATION] : " + ex.Message);
                    AutoIpLogger.AgentTrace.TraceInformation("Detect IP Duplication when call Win32API." + mContext.IPAddress.ToString());
                }
                catch (Exception ex)
                {
                    AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() : " + ex.Message);
                    AutoIpLogger.EventLogTrace.TraceWarning(string.Format(Resources.IPHelperFailAddIPAddress, mContext.IPAddress.ToString())
                            + Environment.NewLine
                            + mContext.GetAdapterInfo());
                    // Any other failure removes the address, records IPHLP_ADD_IP_ADDRESS_FAILED
                    // and moves to SuspendedState.
                    mContext.DeleteIPAddress(true);
                    mContext.Error = AutoIpError.IPHLP_ADD_IP_ADDRESS_FAILED;
                    mContext.MoveNextState(typeof(SuspendedState).FullName);
                }
            }
        }

        void OnAddressChangeXP()
        {
            lock (mContext.SyncRoot)
            {
                try
                {
                    mContext.AddIPAddress(mContext.IPAddress);
                    AutoIpLogger.EventLogTrace.TraceInformation(string.Format(Resources.AgentLostIPAddress, mContext.IPAddress.ToString())
                                + Environment.NewLine
                                + mContext.GetAdapterInfo());
                    AutoIpLogger.AgentTrace.TraceInformation("Success AddIPAddress() : " + mContext.IPAddress); ;
                }
                catch (IPDuplicateException ex)
                {
                    AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() [IP_DUPLICATION] : " + ex.Message);
                    AutoIpLogger.AgentTrace.TraceInformation("Retry Address Reset. Detect IP Duplication when call Win32API." + mContext.IPAddress.ToString());

                    // Resetting the flag makes the next notification with DHCP enabled count again
                    // as a change from manual to DHCP, so OnAddressChange retries the re-add then.
                    mContext.DhcpEnabled = false;
                }
                catch (Exception ex)
                {
                    AutoIpLogger.AgentTrace.TraceError("Failed to AddIPAddress() : " + ex.Message);
                    AutoIpLogger.EventLogTrace.TraceWarning(string.Format(Resources.IPHelperFailAddIPAddress, mContext.IPAddress.ToString())
                            + Environment.NewLine
                            + mContext.GetAdapterInfo());
                    mContext.DeleteIPAddress(true);
                    mContext.Error = AutoIpError.IPHLP_ADD_IP_ADDRESS_FAILED;
                    mContext.MoveNextState(typeof(SuspendedState).FullName);
                }
            }
        }

        public override void OnLinkDown(bool isMoratrium)
        {
            base.OnLinkDown(isMoratrium);
            // When isMoratrium is true, the address is not deleted and advertising is not stopped;
            // only the state moves to AutoIPMoratriumState.
            if (isMoratrium)
            {
                OnLinkDownMoratrium();
            }
            else
            {
                AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPStop + Environment.NewLine + mContext.GetAdapterInfo() );
                // Advertising is stopped before the address is deleted, and outside the lock.
                mContext.StopAddressAdvertise();
                lock (mContext.SyncRoot)
                {
                    mContext.DeleteIPAddress();
                    mContext.MoveNextState(typeof(LinkDownState).FullName);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can pick a different target state for the isMoratrium case.
        /// </summary>
        public virtual void OnLinkDownMoratrium()
        {
            lock (mContext.SyncRoot)
            {
                mContext.MoveNextState(typeof(AutoIPMoratriumState).FullName);
            }
        }

        public override void OnAdapterDisabled()
        {
            base.OnAdapterDisabled();
            AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPStop + Environment.NewLine + mContext.GetAdapterInfo());
            mContext.StopAddressAdvertise();
            lock (mContext.SyncRoot)
            {
                // Unlike the plain link-down path, the adapter-lost path passes true to
                // DeleteIPAddress.
                mContext.DeleteIPAddress(true);
                mContext.MoveNextState(typeof(AdapterLostState).FullName);
            }
        }

        public override void OnSuspend(MessageAsyncResult async , AutoIpError err)
        {
            OnSuspend(async, typeof(SuspendedState), err);
        }

        /// <summary>
        /// Suspend path shared by the public overload, with the next state given as a type. The
        /// error is recorded and the address deleted under the lock. The caller's async result is
        /// completed only after the transition, outside the lock.
        /// </summary>
        protected void OnSuspend(MessageAsyncResult async, Type next, AutoIpError err)
        {
            base.OnSuspend(async, err);
            AutoIpLogger.EventLogTrace.TraceInformation(Resources.AutoIPSuspend + Environment.NewLine + mContext.GetAdapterInfo());
            mContext.StopAddressAdvertise();
            lock (mContext.SyncRoot)
            {
                mContext.Error = err;
                mContext.DeleteIPAddress();
                mContext.MoveNextState(next.FullName);
            }
            async.OnCompleted();
        }

        public override void OnResume(MessageAsyncResult async)
        {
            // In the done state a resume needs no state change, so the request is only traced and
            // completed.
            base.OnResume(async);
            async.OnCompleted();
        }

        /// <summary>AgentStateに対応するAutoIPStateを返す</summary>
        public override AutoIPState State
        {
            get { return AutoIPState.AUTOIP_DONE; }
        }

        /// <summary>
        /// Stops advertising and deletes the address, the same cleanup as a plain link down but
        /// without a state change.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            mContext.StopAddressAdvertise();
            mContext.DeleteIPAddress();
        }
    }
}
