/*
 * Runs as a Windows service that starts a WCF endpoint, an agent manager built from service
 * settings, and a device change notifier that feeds the agent manager. OnStart brings these up in
 * that order, and OnStop takes them down in roughly reverse order, waiting for the agents to
 * finish. Sleep and wake events pause and resume the notifier and post power messages to the agent
 * manager. Start and stop failures are not thrown to the service host; they are kept in the static
 * Error property.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ServiceModel;
using System.Reflection;
using Omron.Alranor.Modules.Tracing.CustomTrace;
using Omron.Alranor.Modules.ServiceFrameworks;

using Msg = Omron.Alranor.Modules.Serial.Properties.ServiceResources;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// アプリケーションのエントリポイント
    /// </summary>
    internal class ServiceMain : ServiceBase
    {
        /// <summary>
        /// Holds designer components; it is disposed only when Dispose runs with disposing set to
        /// true.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// サービス設定値
        /// </summary>
        private ServiceSettings settings;

        /// <summary>
        /// エージェント管理
        /// </summary>
        private AgentManager agentManager;

        /// <summary>
        /// デバイス抜き差し通知
        /// </summary>
        private DeviceChangeNotifier notifier;

        /// <summary>
        /// コンポーネントファイルを処理します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region コンポーネント デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoLog = false;
            this.ServiceName = "Omron.Alranor.Serial.SerialManagementService";
        }
        #endregion
    
        /// <summary>
        /// WCFメッセージ処理
        /// </summary>
        protected SerialWcfService Wcf = new SerialWcfService();

        /// <summary>
        /// サービスのインスタンスを初期化します
        /// </summary>
        public ServiceMain()
        {
            // サービスで必要となるデザイナのサポートされるメソッドです
            InitializeComponent();

            // Without this flag the service host never calls OnPowerEvent, so agents and the
            // notifier would not learn of sleep or wake.
            CanHandlePowerEvent = true;
        }

        /// <summary>
        /// サービス初期化時に発生したエラーを保持
        /// </summary>
        public static SerialException Error { get; set; }

        /// <summary>
        /// サービスを開始します
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Every exception is caught here, so OnStart always returns normally and the failure
            // is kept only in Error.
            try
            {
                // バージョン情報を出力
                Assembly assembly = Assembly.GetExecutingAssembly();
                Version assemblyVersion = assembly.GetName().Version;
                Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStarting
                                                      + "\nAssemblyVersion : " + assemblyVersion.ToString());

                // Clears an error left from an earlier start, so Error reflects only this attempt.
                Error = null;
                Wcf.Start();

                // サービス設定値を取得
                settings = new ServiceSettings();
                
                // エージェント管理の開始
                agentManager = AgentManager.CreateInstance(settings);
                // Initialize must run before Start on the same instance.
                agentManager.Initialize();
                agentManager.Start();

                // デバイス抜き差し通知の開始
                notifier = new DeviceChangeNotifier(agentManager);
                // The notifier holds the agent manager, so device changes are routed to it, and it
                // is configured from the same settings before it starts.
                notifier.Initialize(settings);
                notifier.Start();

                // 開始メッセージ
                Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStarted);
            }
            catch (SerialException e)
            {
                Error = e;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped in a SerialException that carries the original
                // exception.
                Error = new SerialException(0u, 4u, Serial.Properties.Resources.IDS_E_Service, ex);
            }
        }

        /// <summary>
        /// サービスを終了します
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStopping);

                // デバイス抜き差し通知を停止
                if (notifier != null)
                {
                    // The notifier is stopped first, so no new device events reach agents that are
                    // being shut down.
                    notifier.Stop();
                }

                Wcf.Stop();
                
                // エージェント管理の終了
                if (null != agentManager)
                {
                    agentManager.Terminate(this);
                    agentManager.Stop();
                    // Blocks without a timeout until the agent manager signals TerminateEvent, so
                    // OnStop returns only after the agents have finished.
                    agentManager.TerminateEvent.WaitOne();
                }

                Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStopped);
            }
            catch (SerialException e)
            {
                Error = e;
            }
            catch (Exception ex)
            {
                Error = new SerialException(0u, 4u, Serial.Properties.Resources.IDS_E_Service, ex);
            }
        }

        /// <summary>
        /// OS シャットダウン時の処理
        /// シャットダウン処理の中で OnStop() の動作が保証されないためここで処理を行う
        /// </summary>
        protected override void OnShutdown()
        {
            Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_Shutdowning);
            // Reuses the full stop sequence, including the wait for agent termination, during OS
            // shutdown.
            OnStop();
            Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStopped);
            base.OnShutdown();
        }

        /// <summary>
        /// PCのハードウェアの電源に変更が加わった場合にサービス側へ通知が入る
        /// </summary>
        /// <param name="powerStatus">ハードウェアの状態の変化を示す値</param>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Power statuses other than Suspend and ResumeSuspend only reach the base handler.
            switch (powerStatus)
            {
                // 操作システムはスタンバイモードに入ろうとしています。
                case PowerBroadcastStatus.Suspend:
                    Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_Suspending);

                    // エージェント管理へスリープ通知
                    if (null != agentManager)
                    {
                        // Agents are told about the suspend before the notifier is paused, and on
                        // resume the notifier is restarted before agents are told, so the notifier
                        // runs whenever the agents are active.
                        agentManager.PostMessage(new PowerEventMessage(UsbEventType.SuspendPowerEvent));
                    }

                    // デバイス抜き差し通知を停止
                    if (null != notifier)
                    {
                        notifier.Suspend();
                    }
                    Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStopped);
                    break;

                // 操作は中断から再開して継続中である。
                case PowerBroadcastStatus.ResumeSuspend:
                    Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ResumeSuspend);

                    // デバイス抜き差し通知を再開
                    if (null != notifier)
                    {
                        notifier.Resume();
                    }

                    // エージェント管理へ復帰通知
                    if (null != agentManager)
                    {
                        agentManager.PostMessage(new PowerEventMessage(UsbEventType.ResumePowerEvent));
                    }
                    Logger.EventLogTrace.TraceInformation(Msg.IDS_Event_ServiceStarted);
                    break;
            }

            // The base result is returned for every status, so this handler never changes the
            // reply to the system.
            return (base.OnPowerEvent(powerStatus));
        }
    }
}
