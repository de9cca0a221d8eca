using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Ppp.Properties;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Represents the connected state of the PPP connetion between USB device and RAS.
    /// </summary>
    class ConnectedState : PppAgentStateBase, IPppAgentState, IAgentState
    {
        /// <summary>
        /// Initializes a new instance of the ConnectedState class.
        /// </summary>
        /// <param name="context">Context.</param>
        public ConnectedState(PppUsbAgentContext context)
            : base(context)
        {
            //noop
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public override PppAgentStatus State
        {
            // Reported when the PPP link is up and IP routing has started.
            get { return PppAgentStatus.Connected; }
        }

        /// <summary>
        /// Gets the state name.
        /// </summary>
        public override string StateName
        {
            get { return typeof(ConnectedState).Name; }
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
            lock (this.context.SyncRoot)
            {
                //Event log.
                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_Uninstalled);

                // Routing is stopped before the state change and disconnect, so no routes point at
                // a link that is being torn down.
                try
                {
                    //STOP routing
                    this.context.IPRouting.Stop();

                    //Connected state -> Uninstalled state
                    this.context.MoveNextState(typeof(UninstalledState).Name);

                    //Disconnect RAS connection.
                    this.context.Ras.Disconnect();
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
            //Event log.
            PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_DeviceDisconnected);

            // This handler runs without SyncRoot, like DeviceDisconnected in the other states.
            try
            {
                //STOP routing
                this.context.IPRouting.Stop();

                //Connected state -> Disconnected state
                this.context.MoveNextState(typeof(DisconnectedState).Name);

                //Disconnect RAS connection.
                this.context.Ras.Disconnect();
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
            // A disconnect requested through the API goes to Disconnecting, and the device keeps
            // its state.
            lock (this.context.SyncRoot)
            {
                //Event log.
                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_ApiRasDisconnect);

                try
                {
                    //STOP routing
                    this.context.IPRouting.Stop();

                    //Connected state -> Disconnecting state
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
        /// Behaviors when RasDisconnected event are fired.
        /// </summary>
        public override void OnRasDisconnected()
        {
            lock (this.context.SyncRoot)
            {
                //Event log.
                PppLogger.AgentTrace.TraceInformation("[" + this.context.Ras.RasDialParams.szEntryName + "] : " + AgentResources.IDS_Event_Agent_RasDisconnected);

                // After a drop the agent goes back to Negotiate before redialing, so the next
                // RasConnected brings back routing and the Connected state.
                try
                {
                    //STOP routing
                    this.context.IPRouting.Stop();

                    //Connected state -> Negotiate state
                    this.context.MoveNextState(typeof(NegotiateState).Name);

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
                    // If the redial throws, Error is set and the agent falls back to Idle.
                    this.context.Error = exception;
                    this.context.MoveNextState(typeof(IdleState).Name);
                }
                catch (Exception exception)
                {
                    this.context.Error = new PppException(0, 65535u, exception);
                }
            }
        }
    }
}
