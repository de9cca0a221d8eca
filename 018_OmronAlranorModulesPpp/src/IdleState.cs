using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Represents the idle state of the PPP connetion between USB device and RAS.
    /// </summary>
    class IdleState : PppAgentStateBase, IPppAgentState, IAgentState
    {
        /// <summary>
        /// Initializes a new instance of the IdleState class.
        /// </summary>
        /// <param name="context">Context.</param>
        public IdleState(PppUsbAgentContext context)
            : base(context)
        {
            //noop
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public override PppAgentStatus State
        {
            // Idle is where the agent rests after a failed connect; it leaves only on a connect
            // request, an uninstall or a device removal.
            get { return PppAgentStatus.Idle; }
        }

        /// <summary>
        /// Gets the state name.
        /// </summary>
        public override string StateName
        {
            get { return typeof(IdleState).Name; }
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
            // Idle has no RAS link, so uninstalling only changes state.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_Uninstalled);

                    //Idle state -> Uninstalled state
                    this.context.MoveNextState(typeof(UninstalledState).Name);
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
        /// Behaviors when DeviceDisconnected event are fired.
        /// </summary>
        public override void OnDeviceDisconnected()
        {
            // This handler takes no lock, like DeviceDisconnected in the other states.
            try
            {
                //Event log.
                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_DeviceDisconnected);

                //Idle state -> Disconnected state
                this.context.MoveNextState(typeof(DisconnectedState).Name);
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
        /// Behaviors when ApiRasConnect event are fired.
        /// </summary>
        public override void OnApiRasConnect()
        {
            // Moves to Negotiate before dialing so that RAS callbacks coming from the dial reach
            // NegotiateState.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_ApiRasConnect);

                    //Idle state -> Negotiate state
                    this.context.MoveNextState(typeof(NegotiateState).Name);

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
                    //Set PppException.
                    this.context.Error = exception;

                    //Call IAgent.Connect method asynchronous end.
                    if (this.context.ConnectAsyncResult != null)
                    {
                        // Unlike the other handlers, a failure here aborts the pending Connect,
                        // because no RAS callback will complete it; the state stays Negotiate.
                        // The error is set first: the aborted caller reads it.
                        this.context.ConnectAsyncResult.OnAborted();
                    }
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);

                    //Call IAgent.Connect method asynchronous end.
                    if (this.context.ConnectAsyncResult != null)
                    {
                        this.context.ConnectAsyncResult.OnAborted();
                    }
                }
            }
        }
    }
}
