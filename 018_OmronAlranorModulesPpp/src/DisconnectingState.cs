/*
 * Handles agent events while a RAS connection is being torn down and routes each to the next state
 * through context.MoveNextState. Uninstall moves to UninstalledState and loss of the device to
 * DisconnectedState. When RAS reports the disconnection, the device status picks the next state.
 * Any failure in that path still ends in IdleState after the error is recorded in context.Error,
 * while failures in the other handlers are only recorded.
 */
using System;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    internal class DisconnectingState : PppAgentStateBase
    {
        public DisconnectingState(PppUsbAgentContext context)
            : base(context)
        { }

        public override PppAgentStatus State
        {
            get { return PppAgentStatus.Disconnecting; }
        }

        public override string StateName
        {
            get { return typeof(DisconnectingState).Name; }
        }

        public override void OnUninstalled()
        {
            lock (context.SyncRoot)
            {
                try
                {
                    PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                        + Properties.AgentResources.IDS_Event_Agent_Uninstalled);
                    // Uninstall takes priority over the pending disconnection; the agent moves
                    // straight to UninstalledState.
                    context.MoveNextState(typeof(UninstalledState).Name);
                }
                catch (PppException e)
                {
                    // A failed uninstall transition is only recorded in context.Error; no fallback
                    // state is chosen.
                    context.Error = e;
                }
                catch (Exception e)
                {
                    context.Error = new PppException(0, 0xFFFF, e);
                }
            }
        }

        public override void OnDeviceDisconnected()
        {
            try
            {
                PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                    + Properties.AgentResources.IDS_Event_Agent_DeviceDisconnected);
                // Device loss ends the teardown at once: the agent moves to DisconnectedState
                // without a RAS disconnection event.
                context.MoveNextState(typeof(DisconnectedState).Name);
            }
            catch (PppException e)
            {
                // As in OnUninstalled, failures are recorded without a fallback transition.
                context.Error = e;
            }
            catch (Exception e)
            {
                context.Error = new PppException(0, 0xFFFF, e); ;
            }
        }

        public override void OnRasDisconnected()
        {
            lock (context.SyncRoot)
            {
                try
                {
                    PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                        + Properties.AgentResources.IDS_Event_Agent_RasDisconnected);
                    // Example: a device whose DeviceStatus is still Ready goes to IdleState; any
                    // other DeviceStatus value goes to DisconnectedState.
                    if (context.TargetDevice.DeviceStatus == Device.DeviceState.Ready)
                    {
                        context.MoveNextState(typeof(IdleState).Name);
                    }
                    else
                    {
                        context.MoveNextState(typeof(DisconnectedState).Name);
                    }
                }
                catch (PppException e)
                {
                    context.Error = e;

                    // エラープロンプト無しで切断された時　ai.Dispatch(IdleState) する。
                    context.MoveNextState(typeof(IdleState).Name);
                }
                catch (Exception e)
                {
                    // Unlike the other handlers of this state, a non-PppException here also
                    // triggers the IdleState fallback, so the agent does not remain in
                    // DisconnectingState after the failure.
                    context.Error = new PppException(0, 0xFFFF, e);

                    // エラープロンプト無しで切断された時　ai.Dispatch(IdleState) する。
                    context.MoveNextState(typeof(IdleState).Name);
                }
            }
        }
    }
}
