/*
 * Handles agent events while the agent is Disconnected, turning each into a transition through
 * context.MoveNextState, which is given the target state's class name. Uninstall leads to
 * UninstalledState, a rejected RAS connection to RejectedState, and an accepted one to
 * NegotiateState followed by a fresh dial. Device loss, RAS disconnection and RAS failure are
 * ignored in this state. Each handler that changes state holds context.SyncRoot and stores
 * failures in context.Error instead of throwing, wrapping exceptions that are not PppException.
 */
using System;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    internal class DisconnectedState : PppAgentStateBase
    {
        public DisconnectedState(PppUsbAgentContext context)
            : base(context)
        { }

        public override PppAgentStatus State
        {
            get { return PppAgentStatus.Disconnected; }
        }

        public override string StateName
        {
            // Returns the class name, the same string other states pass to MoveNextState to enter
            // this state, as DisconnectingState does on device loss.
            get { return typeof(DisconnectedState).Name; }
        }

        public override void OnUninstalled()
        {
            lock (context.SyncRoot)
            {
                try
                {
                    PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                        + Properties.AgentResources.IDS_Event_Agent_Uninstalled);
                    context.MoveNextState(typeof(UninstalledState).Name);
                }
                catch (PppException e)
                {
                    context.Error = e;
                }
                catch (Exception e)
                {
                    context.Error = new PppException(0, 0xFFFF, e);
                }
            }
        }

        /// <summary>
        /// Ignored; the agent stays in the Disconnected state.
        /// </summary>
        public override void OnDeviceDisconnected()
        {
        }

        public override void OnRasConnectionAccepted()
        {
            lock (context.SyncRoot)
            {
                try
                {
                    PppLogger.EventLog.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                     + Properties.AgentResources.IDS_Event_Agent_RasConnectionAccepted);
                    // The state changes before the redial, so RAS events raised while Disconnect
                    // and Connect run below find the agent already in NegotiateState.
                    context.MoveNextState(typeof(NegotiateState).Name);
                    context.Ras.Disconnect();
                    // A fresh attempt starts with no recorded error, so context.Error afterwards
                    // reflects only this connection.
                    context.Error = null;
                    context.TargetDevice.ClearUserInit();
                    // Speed is read by RasConnection.Dial when it creates the phonebook entry, so
                    // it has to be set before Connect starts the worker thread.
                    context.Ras.Speed = context.TargetDevice.GetProduct().DeviceInfo;
                    context.Ras.Connect();
                }
                catch (PppException e)
                {
                    context.Error = e;

                    // ネゴエラー時　ai.Dispatch(IdleState) する。
                    context.MoveNextState(typeof(IdleState).Name);
                }
                catch (Exception e)
                {
                    // Unlike the PppException case, no fallback transition follows, so the agent
                    // stays in whichever state it had already entered, with this error recorded.
                    context.Error = new PppException(0, 0xFFFF, e);
                }
            }
        }

        public override void OnRasConnectionRejected()
        {
            lock (context.SyncRoot)
            {
                try
                {
                    PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                        + Properties.AgentResources.IDS_Event_Agent_RasConnectionRejected);
                    context.MoveNextState(typeof(RejectedState).Name);
                }
                catch (PppException e)
                {
                    context.Error = e;
                }
                catch (Exception e)
                {
                    context.Error = new PppException(0, 0xFFFF, e);
                }
            }
        }

        /// <summary>
        /// Ignored; no RAS session belongs to this state.
        /// </summary>
        public override void OnRasDisconnected()
        {
        }

        public override void OnRasFailed(object args)
        {
        }
    }
}
