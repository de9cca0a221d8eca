/*
 * Hosts two WCF services: SerialWcfHost on the configured endpoint, and SerialSubscriptionService
 * on the subscription endpoint. Both use one binding and a throttling behavior from
 * SerialWcfSetting. Start opens the main host and then the subscription host; Stop closes or
 * aborts each host that is still open. A failure in either method surfaces as SerialException code
 * 0x302.
 */
using Omron.Alranor.Modules.Serial.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using System;
using System.ServiceModel;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
	/// <summary class="summarytypography">
	/// WCFホストクラス（SerialWcfService）を表します。
	/// </summary>
	internal class SerialWcfService
	{
		/// <summary>
		/// Both host fields are null until Start runs and are reset to null when Stop shuts the
		/// host down.
		/// </summary>
		private ServiceHost servicehost;
		private ServiceHost subscriptionhost;

		/// <summary>
		/// WCFホストサービスを開始します。接続の終了によりServiceHostは、Closedにします。
		/// </summary>
		/// <exception cref="SerialException">WCFサービス関連の異常が発生した場合</exception>
		public void Start()
		{
			try
			{
				Logger.WcfTrace.Trace("WcfHost Starting.");
				var serialWcfSetting = new SerialWcfSetting();
				var binding = serialWcfSetting.GetBinding();
				
				// サービスIFを実装するインスタンスの作成
				this.servicehost = new ServiceHost(typeof(SerialWcfHost));
				this.servicehost.Description.Behaviors.Add(serialWcfSetting.GetServiceThrottlingBehavior());
				this.servicehost.AddServiceEndpoint(typeof(ISerialWcfHost), binding, serialWcfSetting.GetAddress(serialWcfSetting.EndPoint));
				// If opening the subscription host fails after this succeeds, the main host stays
				// open; Stop can still close it because it checks each host separately.
				this.servicehost.Open();

				this.subscriptionhost = new ServiceHost(typeof(SerialSubscriptionService));
				this.subscriptionhost.Description.Behaviors.Add(serialWcfSetting.GetServiceThrottlingBehavior());
				this.subscriptionhost.AddServiceEndpoint(typeof(ISerialSubscriptionService), binding, serialWcfSetting.GetAddress(SerialWcfSetting.SubscriptionEndPoint));
				this.subscriptionhost.Open();

				Logger.WcfTrace.Trace("WcfHost Started.");
			}
			catch (Exception ex)
			{
				throw new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x302, Resources.IDS_E_WcfServiceErrorr, ex);
			}
		}

		/// <summary>
		/// WCFホストサービスを停止します。
		/// </summary>
		/// <exception cref="SerialException">WCFサービス関連の異常が発生した場合</exception>
		public void Stop()
		{
			try
			{
				Logger.WcfTrace.Trace("WcfHost Stoping.");

				// Hosts that are already Closed are skipped.
				if (this.servicehost != null && this.servicehost.State != CommunicationState.Closed)
				{
					Logger.WcfTrace.Trace("WcfHost ServiceHost Stoping.");
					// A faulted host is aborted because calling Close on a faulted WCF
					// communication object throws.
					if (this.servicehost.State == CommunicationState.Faulted)
					{
						this.servicehost.Abort();
					}
					else
					{
						this.servicehost.Close();
					}
					// Clearing the field makes a second Stop call skip this host.
					this.servicehost = null;
					Logger.WcfTrace.Trace("WcfHost ServiceHost Stoped.");
				}
				if (this.subscriptionhost != null && this.subscriptionhost.State != CommunicationState.Closed)
				{
					Logger.WcfTrace.Trace("WcfHost SubscriptionHost Stoping.");
					if (this.subscriptionhost.State == CommunicationState.Faulted)
					{
						this.subscriptionhost.Abort();
					}
					else
					{
						this.subscriptionhost.Close();
					}
					this.subscriptionhost = null;
					Logger.WcfTrace.Trace("WcfHost SubscriptionHost Stoped.");
				}

				Logger.WcfTrace.Trace("WcfHost Stoped.");
			}
			catch (Exception ex)
			{
				// Stop uses the same 0x302 code as Start, so the code alone does not tell a start
				// failure from a stop failure.
				throw new SerialException((uint)ExceptionSeed.CustomError, SerialException.ExceptionCodeSeed | 0x302, Resources.IDS_E_WcfServiceErrorr, ex);
			}
		}
	}
}
