/*
 * Hosts two WCF services: PppWcfHost on the endpoint named in PppWcfSetting under the IPppWcfHost
 * contract, and PppSubscriptionService on the subscription endpoint. Both hosts share one binding
 * and one throttling behavior taken from the same settings object. Start builds and opens them and
 * wraps any failure as a critical PppException. Stop closes whichever hosts are still open; if
 * closing fails, it aborts any host not yet released and rethrows.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Web;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// WCFのサービスホストクラス。
    /// </summary>
    internal class PppWcfService
    {
        /// <summary>
        /// 通信サービスのホスト。
        /// </summary>
        protected ServiceHost servicehost;

        /// <summary>
        /// 通信サービスのホスト。
        /// </summary>
        private ServiceHost subscriptionhost;

        /// <summary>
        /// WCFサービスの開始。
        /// </summary>
        public void Start()
        {
            
            try
            {
                PppLogger.WcfTrace.Trace("WcfHost Starting.");

                Type serviceType = typeof(PppWcfHost);
                Type implType = typeof(IPppWcfHost);

                servicehost = new ServiceHost(serviceType);

                var wcfSetting = new PppWcfSetting();

                //ビヘイビアの設定
                var throttle = wcfSetting.GetServiceThrottlingBehavior();
                var binding = wcfSetting.GetBinding();

                // Behaviors and endpoints must be in the description before Open, because WCF
                // builds the runtime from the description at that point.
                servicehost.Description.Behaviors.Add(throttle);

                servicehost.AddServiceEndpoint(implType, binding, wcfSetting.GetAddress(wcfSetting.EndPoint));

                //Subscriptionも起動する。
                subscriptionhost = new ServiceHost(typeof(PppSubscriptionService));
                subscriptionhost.AddServiceEndpoint(typeof(IPppSubscriptionService), binding, wcfSetting.GetAddress(PppWcfSetting.SubscriptionEndPoint));
                // The same throttle object is added to both hosts, so both get the limits
                // configured in PppWcfSetting.
                subscriptionhost.Description.Behaviors.Add(throttle);

                //サービス開始
                servicehost.Open();
                // The main host opens first, and the subscription host opens only if that
                // succeeded.
                subscriptionhost.Open();

                PppLogger.WcfTrace.Trace("WcfHost Started.");
            }
            catch (Exception exception)
            {
                throw new PppException(ErrorCode.Critical, (uint)ServiceError.WcfService, Resources.IDS_E_WcfServiceErrorr, exception);
            }
        }
 /// <summary>
 /// WCFサービスの停止。
 /// </summary>
 public void Stop()
        {
            try
            {
                PppLogger.WcfTrace.Trace("WcfHost Stoping.");
                // Close is skipped for a host that is already Closed, while Close on a Faulted
                // host throws and sends control to the catch below. Setting the field to null
                // after Close lets the catch tell which host still needs Abort.
                if (servicehost != null && servicehost.State != CommunicationState.Closed)
                {
                    servicehost.Close();
                    servicehost = null;
                }
                if (subscriptionhost != null && subscriptionhost.State != CommunicationState.Closed)
                {
                    subscriptionhost.Close();
                    subscriptionhost = null;
                }

                PppLogger.WcfTrace.Trace("WcfHost Stoped.");
            }
            catch (Exception exception)
            {
                // Abort ends any host not yet released without waiting for calls in progress.
                if (servicehost != null) servicehost.Abort();
                if (subscriptionhost != null) subscriptionhost.Abort();
                throw new PppException(ErrorCode.Critical, (uint)ServiceError.WcfService, Resources.IDS_E_WcfServiceErrorr, exception);
            }
        }
    }
}
