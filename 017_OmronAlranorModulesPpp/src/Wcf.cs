/*
 * Supplies the WCF host settings for the PPP service and three agent messages. PppWcfSetting hands
 * a registry key path to WcfSetting, names the named-pipe endpoint and its subscription address,
 * and forwards the limits and timeouts it implements explicitly to the base values. Each message
 * class reports one AgentEventType through explicit IMessage members and carries no arguments.
 * RasConnectionAcceptedMessage derives from AsyncMessageBase with a MessageAsyncResult built from
 * two nulls; the other two derive from MessageBase.
 */
using System;
using System.ServiceModel;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Pppサービスの１つのインスタンスのWCFホストを構成します。
    /// </summary>
    public class PppWcfSetting : WcfSetting, IWcfSetting
    {

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.PppWcfSetting"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public PppWcfSetting()
            : base(@"SYSTEM\CurrentControlSet\Services\OMRON_UC_Manager\Properties")
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual string EndPoint
        {
            get
            {
                // Virtual, so a derived setting can return another address; the subscription
                // address below is this path plus "Subscription/".
                return @"net.pipe://localhost/Omron.Alranor.PPPManagementService/";
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public static string SubscriptionEndPoint
        {
            get
            {
                // Static, unlike EndPoint, so it stays the same even when a derived class
                // overrides EndPoint.
                return @"net.pipe://localhost/Omron.Alranor.PPPManagementService/Subscription/";
            }
        }

        #region IWcfSetting メンバ

        /// <summary>
        /// Each explicit IWcfSetting member returns the matching base WcfSetting property
        /// unchanged, so reading through the interface gives the same value as reading the class.
        /// </summary>
        int IWcfSetting.MaxConcurrentCalls
        {
            get
            {
                return base.MaxConcurrentCalls;
            }
        }

        int IWcfSetting.MaxConcurrentInstances
        {
            get
            {
                return base.MaxConcurrentInstances;
            }
        }

        int IWcfSetting.MaxConcurrentSessions
        {
            get
            {
                return base.MaxConcurrentSessions;
            }
        }

        TimeSpan IWcfSetting.OpenTimeout
        {
            get
            {
                return base.OpenTimeout;
            }
        }

        TimeSpan IWcfSetting.CloseTimeout
        {
            get
            {
                return base.CloseTimeout;
            }
        }

        TimeSpan IWcfSetting.SendTimeout
        {
            get
            {
                return base.SendTimeout;
            }
        }

        TimeSpan IWcfSetting.ReceiveTimeout
        {
            get
            {
                return base.ReceiveTimeout;
            }
        }

        #endregion
    }

    /// <summary>
    /// 
    /// </summary>
    public class RasConnectionAcceptedMessage : AsyncMessageBase, IMessage
    {

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.RasConnectionAcceptedMessage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public RasConnectionAcceptedMessage()
            : base(new MessageAsyncResult(null, null))
        {
        }

        #region IMessage メンバ

        /// <summary>
        /// Cast to int because IMessage exposes the event type as int; here it is
        /// AgentEventType.RasConnectionAccepted, 3.
        /// </summary>
        int IMessage.EventType
        {
            get
            {
                return (int)AgentEventType.RasConnectionAccepted;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array, so a receiver reading Args must allow for null.
        /// </summary>
        object[] IMessage.Args
        {
            get
            {
                // 引数は使用しない
                return null;
            }
        }

        #endregion Message の実装
    }

    /// <summary>
    /// 
    /// </summary>
    public class RasConnectedMessage : MessageBase, IMessage
    {

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.RasConnectedMessage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public RasConnectedMessage()
        {
        }

        #region IMessage メンバ

        /// <summary>
        /// Reports AgentEventType.RasConnected, 7; this message derives from MessageBase and is
        /// given no MessageAsyncResult.
        /// </summary>
        int IMessage.EventType
        {
            get
            {
                return (int)AgentEventType.RasConnected;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                // 引数は使用しない(nullを返す)
                return null;
            }
        }

        #endregion Message の実装
    }

    /// <summary>
    /// 
    /// </summary>
    public class ApiRasDisconnectMessage : MessageBase, IMessage
    {

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.ApiRasDisconnectMessage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ApiRasDisconnectMessage()
        {
        }

        #region IMessage メンバ

        /// <summary>
        /// Reports AgentEventType.ApiRasDisconnect, 6; like RasConnectedMessage, it carries no
        /// MessageAsyncResult.
        /// </summary>
        int IMessage.EventType
        {
            get
            {
                return (int)AgentEventType.ApiRasDisconnect;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                // 引数は使わない(nullを返す)
                return null;
            }
        }

        #endregion Message の実装
    }
}
