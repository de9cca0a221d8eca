using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Represents the uninstalled state of the PPP connetion between USB device and RAS.
    /// </summary>
    class UninstalledState
        : PppAgentStateBase, IPppAgentState, IAgentState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the UninstalledState class.
        /// </summary>
        /// <param name="context">Context.</param>
        public UninstalledState(PppUsbAgentContext context)
            : base(context)
        {
            //noop
        }
        #endregion

        /// <summary>
        /// Gets the status.
        /// </summary>
        public override PppAgentStatus State
        {
            // Uninstalled is left only through RasConnectionAccepted or RasConnectionRejected.
            get { return PppAgentStatus.Uninstalled; }
        }

        /// <summary>
        /// Gets the state name.
        /// </summary>
        public override string StateName
        {
            // Must match the typeof(...).Name strings used in MoveNextState calls.
            get { return typeof(UninstalledState).Name; }
        }
        string IAgentState.Name
        {
            get { return base.Name; }
        }

        /// <summary>
        /// Behaviors when RasConnectionAccepted event are fired.
        /// </summary>
        public override void OnRasConnectionAccepted()
        {
            // Accepting moves to Negotiate before dialing, so the RAS events raised while
            // connecting are handled by NegotiateState.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.EventLog.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasConnectionAccepted);

                    //Uninstalled state -> Negotiate state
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
                    this.context.Error = exception;
                    // If setup or dialing fails, the agent goes to Idle so a later ApiRasConnect
                    // can try again.
                    this.context.MoveNextState(typeof(IdleState).Name);
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                    this.context.MoveNextState(typeof(IdleState).Name);
                }
            }
        }

        /// <summary>
        /// Behaviors when RasConnectionRejected event are fired.
        /// </summary>
        public override void OnRasConnectionRejected()
        {
            // Rejection only changes state; no RAS connection exists yet, so there is nothing to
            // disconnect.
            lock (this.context.SyncRoot)
            {
                try
                {
                    //Event log.
                    PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasConnectionRejected);

                    //Uninstalled state -> Rejected state
                    this.context.MoveNextState(typeof(RejectedState).Name);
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
    }
}
