using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Represents the negotiate state of the PPP connetion between USB device and RAS.
    /// </summary>
    class NegotiateState : PppAgentStateBase, IPppAgentState, IAgentState
    {
        /// <summary>
        /// Initializes a new instance of the NegotiateState class.
        /// </summary>
        /// <param name="context">Context.</param>
        public NegotiateState(PppUsbAgentContext context) 
            : base(context)
        {
        }



        /// <summary>
        /// Gets the status.
        /// </summary>
        public override PppAgentStatus State
        {
            // Reported to callers as the Negotiate status; the state machine itself looks states
            // up by StateName.
            get { return PppAgentStatus.Negotiate; }
        }

        /// <summary>
        /// Gets the state name.
        /// </summary>
        public override string StateName
        {
            // Must match the name passed to MoveNextState, which always uses typeof(...).Name, so
            // renaming the class keeps transitions consistent.
            get { return typeof(NegotiateState).Name; }
        }
        string IAgentState.Name
        {
            get { return base.Name; }
        }

        /// <summary>
        /// Behaviors when Uninstalled event are fired.
        /// </summary>
        public override void OnUninstalled()
        {
            // Every handler here except OnDeviceDisconnected takes SyncRoot so state changes and
            // RAS calls from different event sources do not interleave.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_Uninstalled);

                    //Disconnect RAS connection.
                    this.context.Ras.Disconnect();

                    //Negotiate state -> Uninstalled state
                    this.context.MoveNextState(typeof(UninstalledState).Name);
                }
                catch (PppException exception)
                {
                    this.context.Error = exception;
                }
                catch (Exception exception)
                {
                    // Non-PPP exceptions are wrapped with the catch-all detail code 65535 so
                    // callers always see a PppException in Error.
                    this.context.Error = new PppException(0, 65535u, exception);
                }
            }
        }

        /// <summary>
        /// Behaviors when DeviceDisconnected event are fired.
        /// </summary>
        public override void OnDeviceDisconnected()
        {
            // This handler takes no lock, unlike the others, and may run while another handler
            // holds SyncRoot.
            try
            {
                //Event log.
                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_DeviceDisconnected);

                //Negotiate state -> Disconnected state
                this.context.MoveNextState(typeof(DisconnectedState).Name);

                //Connection failure exception (RAS error 633)
                if (this.context.Error != null && this.context.Error.ErrorInfo.DetailCode == 633u)
                {
                    // Only reached when OnRasFailed recorded RAS error 633 and disabled the
                    // device; the device is re-enabled here instead of disconnecting RAS again,
                    // because OnRasFailed already did that.
                    try
                    {
                        //Wait for disconnecting was completed.
                        System.Threading.Thread.Sleep(2000);

                        //Start USB device's set processing.
                        PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : Device enable start.");

                        // Re-enabling lets the device come back after the disable that OnRasFailed
                        // did for error 633.
                        DeviceManager.Enable((IDevice)this.context.TargetDevice);

                        //Finished USB device's set processing.
                        PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : Device enable finished.");
                    }
                    catch (DeviceException exception)
                    {
                        // Device failures are reported with category 3 and the device's own error
                        // code, unlike the category 0 used for RAS errors.
                        this.context.Error = new PppException(
                            3u,
                            (uint)exception.ErrorCode,
                            exception);
                    }
                    
                }
                else
                {
                    //Disconnect RAS connection.
                    this.context.Ras.Disconnect();
                }
            }
            catch (PppException exception)
            {
                this.context.Error = exception;
            }
            catch (Exception exception)
            {
                this.context.Error = new PppException(0, 65535u, exception);
            }
        }

        /// <summary>
        /// Behaviors when ApiRasDisconnect event are fired.
        /// </summary>
        public override void OnApiRasDisconnect()
        {
            // A disconnect requested through the API moves to Disconnecting before the RAS link is
            // torn down, so later RAS events are handled by that state.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_ApiRasDisconnect);

                    //Negotiate state -> Disconnecting state
                    this.context.MoveNextState(typeof(DisconnectingState).Name);

                    //Disconnect RAS connection.
                    this.context.Ras.Disconnect();

                    // Disconnect returns once the line is hung up, and the dial worker reports
                    // only line drops, so Disconnecting handles the end of the line here.
                    this.context.CurrentState.OnRasDisconnected();
                }
                catch (PppException exception)
                {
                    this.context.Error = exception;
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                }
            }
        }

        /// <summary>
        /// Behaviors when RasConnected event are fired.
        /// </summary>
        public override void OnRasConnected()
        {
            // Error is cleared before routing and completion so a connect that finally succeeds
            // does not report an error from an earlier failed attempt.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.EventLog.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasConnected);

                    //Set error infomation to null.
                    this.context.Error = null;

                    //IP address routing for Droid
                    IPRouting.AddPppEntry(
                        System.Net.IPAddress.Parse(context.Ras.RasPppIP.szServerIpAddress),
                        System.Net.IPAddress.Parse(context.Ras.RasPppIP.szIpAddress));

                    //Call IAgent.Connect method asynchronous end.
                    if (this.context.ConnectAsyncResult != null)
                    {
                        // The waiting Connect caller is completed before the state becomes
                        // Connected, so it may still observe Negotiate for a moment.
                        this.context.ConnectAsyncResult.OnCompleted();
                    }

                    PppLogger.AgentTrace.Trace(this.context.Ras.RasPppIP.szServerIpAddress + "  " + this.context.Ras.RasPppIP.szIpAddress);

                    //Negptiate state -> Connected state
                    this.context.MoveNextState(typeof(ConnectedState).Name);
                    //Ppp.IPRouting routing start
                    this.context.IPRouting.Start(this.context.Ras.RasPppIP.szServerIpAddress, this.context.Ras.RasPppIP.szIpAddress);
                }
                catch (PppException exception)
                {
                    this.context.Error = exception;
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                }
            }
        }

        /// <summary>
        /// Behaviors when RasDisconnected event are fired.
        /// </summary>
        public override void OnRasDisconnected()
        {
            // A drop during negotiation stays in Negotiate and redials straight away, repeating
            // the same setup steps used for a fresh connect.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasDisconnected);

                    //Disconnect RAS connection.
                    this.context.Ras.Disconnect();

                    //Reconnect for RAS server connection.
                    PppLogger.AgentTrace.Trace("[" + this.context.Ras.RasDialParams.szEntryName + "] : Reconnecting.");
                    //Set error infomation to null.
                    this.context.Error = null;
                    //Clear device initial sequence.
                    this.context.TargetDevice.ClearUserInit();
                    //Set baud rate.
                    this.context.Ras.Speed = this.context.TargetDevice.GetProduct().DeviceInfo;
                    //Connect.
                    this.context.Ras.Connect();

                }
                catch (PppException exception)
                {
                    this.context.Error = exception;
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                }
            }
        }

        /// <summary>
        /// Behaviors when RasFailed event are fired.
        /// </summary>
        /// <param name="args">Event data.</param>
        public override void OnRasFailed(object args)
        {
            // Every failure first tears down the RAS link so a redial or a device disable starts
            // from a closed connection.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Disconnect RAS connection.
                    //Because error occur in RAS mode.
                    this.context.Ras.Disconnect();

                    //Error code
                    if (args == null)
                    {
                        //Event log.
                        PppLogger.EventLog.TraceWarning("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasFailed_Unknown);
                        // Without callback data no error code is known, so the state and Error are
                        // left unchanged.
                        return;
                    }

                    //Get callback arguments.
                    RasCallbackArgs arg = args as RasCallbackArgs;

                    //Error information.
                    string errorInfo =
                        "[" + this.context.Ras.RasDialParams.szEntryName + "] : "
                        + arg.RasError.ToString() + " " + RasAPI.RasGetErrorString(arg.RasError);

                    //Change recovery settings.
                    switch (arg.RasError)
                    {
                        //RAS error 633
                        case 633:
                            //Set PppException.
                            this.context.Error = new PppException(0, arg.RasError, errorInfo);

                            //Device disable start.
                            try
                            {
                                // For 633 the device is disabled; if that works, the handler
                                // returns while still in Negotiate so the DeviceDisconnected event
                                // that follows triggers the re-enable.
                                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : Device disable start.");

                                //Check device state.
                                if (DeviceManager.Disable(this.context.TargetDevice))
                                {
                                    //Finished USB device's set processing.
                                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + arg.RasError.ToString() + " Device disable finished.");
                                    // Error keeps detail code 633 here, which is what
                                    // OnDeviceDisconnected checks to decide whether to re-enable
                                    // the device.
                                    return;
                                }
                                else
                                {
                                    //Finished USB device's set processing.
                                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : Device can not disabled.");
                                }
                            }
                            catch {/*noop*/ }

                            //Set infomation.
                            errorInfo = "[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Information_Agent_RecoveryScheme;
                            // The disable failed or threw, so recovery stops: the original error
                            // code is kept with the recovery text instead of the RAS text.
                            this.context.Error = new PppException(0, arg.RasError, errorInfo);

                            //Call IAgent.Connect method asynchronous end.
                            if (this.context.ConnectAsyncResult != null)
                            {
                                // The pending Connect is aborted before going to Idle, so the
                                // caller is not left waiting.
                                this.context.ConnectAsyncResult.OnAborted();
                            }

                            //Negotiate state -> Idle state.
                            this.context.MoveNextState(typeof(IdleState).Name);

                            // Idle only accepts a new ApiRasConnect, so the link stays down until
                            // a caller asks again.
                            break;
                        //RAS errors 720, 721, 756 and 797
                        case 720:
                        // These codes give up straight away and go to Idle with recovery advice
                        // added to the message, and are never redialed.
                        case 721:
                        case 756:
                        case 797:
                            //Set information.
                            errorInfo = errorInfo + Environment.NewLine + AgentResources.IDS_Information_Agent_RecoveryScheme;
                            this.context.Error = new PppException(0, arg.RasError, errorInfo);

                            //Call IAgent.Connect method asynchronous end.
                            if (this.context.ConnectAsyncResult != null)
                            {
                                this.context.ConnectAsyncResult.OnAborted();
                            }

                            //Change agent status.
                            this.context.MoveNextState(typeof(IdleState).Name);

                            break;
                        // Other errors redial only while the device is still enabled; Error is set
                        // first so it is kept if the device has gone.
                        default:
                            //Information.
                            this.context.Error = new PppException(0, arg.RasError, errorInfo);

                            //Serveral device disconnected.
                            if (this.context.TargetDevice.DeviceStatus == Device.DeviceState.Enable)
                            {
                                //Reconnect for RAS server connection.
                                PppLogger.EventLog.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Information_Agent_Reconnecting);
                                //Set error infomation to null.
                                this.context.Error = null;
                                //Clear device initial sequence.
                                this.context.TargetDevice.ClearUserInit();
                                //Set baud rate.
                                this.context.Ras.Speed = this.context.TargetDevice.GetProduct().DeviceInfo;
                                //Connect.
                                this.context.Ras.Connect();
                            }
                            else
                            {
                                //Change agent status.
                                this.context.MoveNextState(typeof(DisconnectedState).Name);
                            }
                            // Redialing leaves the state in Negotiate, so if the failure keeps
                            // happening the handler loops through this branch again.
                            break;
                    }
                }
                catch (PppException exception)
                {
                    this.context.Error = exception;
                    // A failure while handling a failure drops to Idle so the machine does not
                    // stay in Negotiate with no dial in progress.
                    this.context.MoveNextState(typeof(IdleState).Name);
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                    this.context.MoveNextState(typeof(IdleState).Name);
                }
            }
        }
    }
}
