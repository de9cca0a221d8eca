/*
 * Handles agent events after a RAS connection has been rejected. Uninstall and device loss are the
 * events overridden here, moving to UninstalledState and DisconnectedState through
 * context.MoveNextState; failures are stored in context.Error with no fallback transition.
 */
using System;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.Ppp;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Ppp
{
    internal class RejectedState : PppAgentStateBase
    {
        public RejectedState(PppUsbAgentContext context)
            : base(context)
        { }

        public override PppAgentStatus State
        {
            get { return PppAgentStatus.Rejected; }
        }

        public override string StateName
        {
            // Returns the class name, which DisconnectedState passes to MoveNextState when a RAS
            // connection is rejected.
            get { return typeof(RejectedState).Name; }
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
        /// Device loss overrides the rejection: the agent moves to DisconnectedState, the same
        /// target DisconnectingState uses for this event.
        /// </summary>
        public override void OnDeviceDisconnected()
        {
            try
            {
                PppLogger.AgentTrace.TraceInformation("[" + context.Ras.RasDialParams.szEntryName + "] : "
                    + Properties.AgentResources.IDS_Event_Agent_DeviceDisconnected);
                context.MoveNextState(typeof(DisconnectedState).Name);
            }
            catch (PppException e)
            {
                context.Error = e;
            }
            catch (Exception e)
            {
                // Exceptions other than PppException are wrapped so that context.Error always
                // holds a PppException.
                context.Error = new PppException(0, 0xFFFF, e); ;
            }
        }
    }
}
