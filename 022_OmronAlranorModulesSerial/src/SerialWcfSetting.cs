/*
 * WCF settings for the serial management service. The constructor passes a registry key path to
 * WcfSetting. The service and subscription endpoints are fixed local net.pipe addresses. The
 * IWcfSetting members are explicit implementations that forward to the inherited properties of the
 * same names.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Serial モジュールの WCF パラメータ。
    /// </summary>
    public class SerialWcfSetting : WcfSetting, IWcfSetting
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SerialWcfSetting()
            : base(@"SYSTEM\CurrentControlSet\Services\OMRON_USC_Manager\Properties")
        {
        }

        /// <summary>
        /// サービスのエンドポイントを取得します。
        /// </summary>
        public virtual string EndPoint
        {
            get
            {
                // Virtual, so a subclass can move the service endpoint; the static subscription
                // address is not tied to this value and would not move with it.
                return "net.pipe://localhost/Omron.Alranor.SerialManagementService/";
            }
        }

        /// <summary>
        /// サブスクリプションのサービスエンドポイントを返します。
        /// </summary>
        public static string SubscriptionEndPoint
        {
            get { return "net.pipe://localhost/Omron.Alranor.SerialManagementService/Subscription/"; }
        }
        /// <summary>
        /// Because these are explicit implementations, the values can be reached only through an
        /// IWcfSetting reference; each one returns the inherited WcfSetting property.
        /// </summary>
        int IWcfSetting.MaxConcurrentCalls
        {
            get
            {
                return MaxConcurrentCalls;
            }
        }

        int IWcfSetting.MaxConcurrentInstances
        {
            get
            {
                return MaxConcurrentInstances;
            }
        }

        int IWcfSetting.MaxConcurrentSessions
        {
            get
            {
                return MaxConcurrentSessions;
            }
        }

        TimeSpan IWcfSetting.OpenTimeout
        {
            get { return OpenTimeout; }
        }

        TimeSpan IWcfSetting.CloseTimeout
        {
            get { return CloseTimeout; }
        }

        TimeSpan IWcfSetting.SendTimeout
        {
            get { return SendTimeout; }
        }

        TimeSpan IWcfSetting.ReceiveTimeout
        {
            get { return ReceiveTimeout; }
        }
    }
}
