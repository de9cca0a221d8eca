/*
 * Gives the service six named trace sources, one each for agent, message, WCF, service, event log
 * and ARP. Each is created once in a static field initializer. When built, each AutoIpTrace loads
 * its settings from the Tracing\AutoIp directory under the path held in a machine environment
 * variable. Only the event log source passes true for isEventLog.
 */
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.AutoIP;

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// ServiceLoggerは AutoIP サービスプロセスのトレースソースを生成・初期化して返却するstatic クラスです。
    /// Omron.Alranor.Modules.AutoIP.AutoIpTraceのインスタンスを用途に応じて作成してサービスプロセス内で利用します。
    /// </summary>
    /// <example>
    /// <code>
    /// これはAutoIPServiceユニット で各トレースクラスを使う典型的なコードです。
    /// 以下のようにトレースしたい箇所で目的のトレースソースのプロパティを取得し、
    /// 該当クラスの Trace() メソッドを呼び出します。
    /// 
    ///		AutoIpLogger.ServiceTrace.Trace("AutoIPServiceEntry コンストラクタ");
    /// </code>
    /// </example>
    public class AutoIpLogger
    {

		/// <summary>AutoIpのトレース処理に使用するTraceSource</summary>
        private static AutoIpTrace mAutoIP_Agent = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.Agent", false);

		/// <summary>AutoIpのトレース処理に使用するTraceSource</summary>
        private static AutoIpTrace mAutoIP_Message = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.Message", false);

		/// <summary>AutoIpのトレース処理に使用するTraceSource</summary>
		private static AutoIpTrace mAutoIP_Wcf = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.Wcf", false);

		/// <summary>AutoIpのトレース処理に使用するTraceSource</summary>
		private static AutoIpTrace mAutoIP_Service = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.Service", false);

		/// <summary>AutoIpのトレース処理に使用するTraceSource</summary>
		private static AutoIpTrace mAutoIP_EventLog = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.EventLog", true);

        /// <summary>AutoIp IPアドレス確認に使用するTraceSource</summary>
        private static AutoIpTrace mAutoIP_Arp = new AutoIpTrace("Omron.Alranor.Modules.AutoIP.Arp", false);

		/// <summary>
		/// These properties return the same instance on every call, so all callers share one source
		/// per area.
		/// </summary>
		public static AutoIpTrace AgentTrace
		{
			get
			{
				return mAutoIP_Agent;
			}
		}

		public static AutoIpTrace MessageTrace
		{
			get
			{
				return mAutoIP_Message;
			}
		}

		public static AutoIpTrace WcfTrace
		{
			get
			{
				return mAutoIP_Wcf;
			}
		}

		public static AutoIpTrace ServiceTrace
		{
			get
			{
				return mAutoIP_Service;
			}
		}

		public static AutoIpTrace EventLogTrace
		{
			get
			{
				return mAutoIP_EventLog;
			}
		}

        /// <summary>
        /// ArpTrace is typed as the base CustomTraceSource, so callers see only that class's
        /// members.
        /// </summary>
        public static CustomTraceSource ArpTrace
        {
            get
            {
                return mAutoIP_Arp;
            }
        }

    }
}
