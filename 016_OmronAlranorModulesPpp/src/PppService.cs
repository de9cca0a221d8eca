/*
 * Runs the equipment service: on start it logs the assembly version, opens the WCF endpoint,
 * builds settings, creates and starts the agent manager, and finally starts the device-change
 * notifier that feeds it. Stop reverses this, closing WCF first, then the notifier, then
 * terminating the agent manager and waiting until it signals completion. Shutdown reuses the stop
 * path, while suspend and resume are only forwarded as messages to the agent manager. Failures in
 * start or stop are never rethrown; they are kept in the static Error property, with
 * non-PppException errors wrapped.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.ComponentModel;
using Omron.Alranor.Modules.Ppp.Properties;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Tracing.CustomTrace;
using ServiceResources = Omron.Alranor.Modules.Ppp.Properties.ServiceResources;

namespace Omron.Alranor.Modules.Ppp
{
    internal class PppService : ServiceBase
    {
        private IContainer components = null;
        private PppSettings settings = null;
        private AgentManager agentManager = null;
        private DeviceChangeNotifier notifier = null;
        protected PppWcfService wcf = new PppWcfService();
        /// <summary>
        /// Static, so it is shared by every instance; the last failure recorded overwrites any
        /// earlier one.
        /// </summary>
        private static PppException error = null;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// With AutoLog off, ServiceBase writes no event-log entries of its own, so all start/stop
        /// logging comes from PppLogger.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.AutoLog = false;
            this.ServiceName = "Omron.Alranor.Ppp.PppManagementService";
        }

        public PppService()
        {
            this.InitializeComponent();
            // Without this flag the service control manager never calls OnPowerEvent, and
            // suspend/resume would not reach the agent manager.
            this.CanHandlePowerEvent = true;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the error
        /// </summary>
        //---------------------------------------------------------------------
        public static PppException Error
        {
            get { return PppService.error; }
            set { PppService.error = value; }
        }

        /// <summary>
        /// Because every exception is caught, OnStart always returns normally and the service is
        /// reported as running even after a failure; callers must check Error to learn the cause.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                Version ver = asm.GetName().Version;

                PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStarting +
                                                    "\nAssemblyVersion : " + ver.ToString());
                // Cleared on each start so that an error from an earlier run is not reported for
                // this one.
                PppService.Error = null;

                // WCFの開始処理
                this.wcf.Start();

                // 各種初期化
                this.settings = new PppSettings();
                // Initialize and Start must run in this order before the notifier is built, since
                // the notifier is handed this already started manager.
                this.agentManager = AgentManager.CreateInstance(this.settings);
                this.agentManager.Initialize();
                this.agentManager.Start();

                this.notifier = new DeviceChangeNotifier(this.agentManager);
                this.notifier.Initialize(this.settings);
                this.notifier.Start();                  // 起動時の検知はここからAgentに対して行っている、そのため処理の最後に起動する必要がある

                PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStarted);
            }
            catch (PppException ex)
            {
                PppService.Error = ex;
            }
            catch (Exception ex)
            {
                // Any unexpected exception is wrapped with the service error codes and kept as the
                // inner exception, so Error always holds a PppException.
                PppService.Error = new PppException((uint)PppErrorCodes.ServiceFrameworks, 
                                                    (uint)PppErrorSubCodes.PPPService, 
                                                    Resources.IDS_E_Service,
                                                    ex);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Stopイベント
        /// </summary>
        //---------------------------------------------------------------------
        protected override void OnStop()
        {
            // notifier and agentManager stay null if OnStart failed before assigning them, hence
            // the null checks; wcf is created with the object and is never null here.
            try
            {
                PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStopping);

                // WCFの停止処理
                try
                {
                    this.wcf.Stop();
                }
                finally
                {
                    try
                    {
                        if( this.notifier != null )
                        {
                            // The notifier, which reports device changes to the agent manager, is stopped
                            // before that manager is terminated.
                            this.notifier.Stop();
                        }
                    }
                    finally
                    {
                        if (this.agentManager != null)
                        {
                            this.agentManager.Terminate(this);
                            this.agentManager.Stop();
                            // Blocks with no timeout until the manager sets TerminateEvent; if it is never
                            // set, OnStop does not return.
                            this.agentManager.TerminateEvent.WaitOne();
                        }
                    }
                }

                PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStopped);
            }
            catch (PppException ex)
            {
                PppService.Error = ex;
            }
            catch (Exception ex)
            {
                PppService.Error = new PppException((uint)PppErrorCodes.ServiceFrameworks,
                                                    (uint)PppErrorSubCodes.PPPService,
                                                    Resources.IDS_E_Service,
                                                    ex);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Shutdownイベント
        /// </summary>
        /// 
        /// <remarks>
        /// OS突然終了時に呼ばれる
        /// OnStop相当の終了処理を行い、本サービスを終了させる
        /// </remarks>
        //---------------------------------------------------------------------
        protected override void OnShutdown()
        {
            PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_Shutdowning);

            // 終了時の処理はOnStopと同じ
            this.OnStop();

            PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStopped);

            // Runs only after OnStop has returned, and OnStop never throws, so this call is always
            // reached.
            base.OnShutdown();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// パワーイベント
        /// </summary>
        //---------------------------------------------------------------------
        protected override bool  OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Only Suspend and ResumeSuspend are acted on; every other status goes straight to the
            // base call.
            switch( powerStatus )
            {
                case PowerBroadcastStatus.Suspend:          // サスペンド遷移開始
                    PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_Suspending);

                    if( this.agentManager != null )
                    {
                        // Skipped when OnStart failed before creating the manager, so a suspend is
                        // then only logged.
                        this.agentManager.PostMessage(new SuspendPowerEventMessage());
                    }

                    PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStopped);

                    break;

                case PowerBroadcastStatus.ResumeSuspend:    // サスペンド復帰
                    PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ResumeSuspend);

                    if( this.agentManager != null )
                    {
                        this.agentManager.PostMessage(new ResumePowerEventMessage());
                    }

                    PppLogger.EventLog.TraceInformation(Properties.ServiceResources.IDS_Event_ServiceStarted);

                    break;
            }

            // The base result is returned for every status, whether or not it was handled above.
            return base.OnPowerEvent(powerStatus);
        }
    }
}
