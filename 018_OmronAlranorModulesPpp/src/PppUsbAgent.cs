using System;
using Omron.Alranor.Modules.ServiceFrameworks;
using Omron.Alranor.Modules.Device;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPP USB Driver
    /// </summary>
    public class PppUsbAgent : PppAgentBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="context">Agent context</param>
        public PppUsbAgent(AgentContextBase<IPppAgentState> context)
            :base(context)
        {
            PppLogger.AgentTrace.Trace("PppUsbAgent : Initilize.");
            ((PppUsbAgentContext)context).Ras.Receiver = this;
        }

        /// <summary>
        /// Create a new instance for a device and specific agent setting.
        /// Device should already be attached to main process
        /// This method will cretate a new USB external communication and 
        /// initilize AgentComponents.
        /// </summary>
        /// <param name="group">Device Description. Host name is in the description.</param>
        /// <param name="device">USB device module</param>
        /// <param name="setting">Agent settings</param>
        /// <returns>A new Agent instance</returns>
        public static IPppAgent CreateInstance(string group, IUsbDevice device, PppSettings setting)
        {
            PppLogger.AgentTrace.Trace("PppUsbAgent : CreateInstance.");
            try
            {
                // Context construction may throw; it is logged before being passed on.
                var context = new PppUsbAgentContext(group, device, setting);
                return new PppUsbAgent(context);
            }
            catch (Exception ex)
            {
                PppLogger.AgentTrace.Trace("PppUsbAgent : CreateInstance Error" + Environment.NewLine + ex.Message);
                // Rethrowing with "throw ex" replaces the stack trace with this frame's, so
                // callers see the failure as raised here.
                throw ex;
            }
        }

        /// <summary>
        /// Connected callback method on RAS status changed.
        /// </summary>
        /// <param name="args">callback event args</param>
        protected override void RasConnectedCallback(RasCallbackArgs args)
        {
            // Callbacks arrive from the RAS event source, so every exception is caught here and
            // never reaches the caller.
            try
            {
                PppLogger.RasTrace.Trace("RasCallback : Ras Connected.");

                // UserData is cast to PppUsbAgent, so the callback posts to the agent carried in
                // the event args rather than to this instance; any other type throws and is
                // swallowed below.
                PppUsbAgent agent = (PppUsbAgent)args.UserData;
                agent.PostMessage(new RasConnectedMessage());
            }
            catch (Exception ex)
            {
                // Do not throw exception here
            }
        }

        /// <summary>
        /// Disconnected callback method on RAS status changed.
        /// </summary>
        /// <param name="args">callback event args</param>
        protected override void RasDisconnectedCallback(RasCallbackArgs args)
        {
            try
            {
                PppUsbAgent agent = (PppUsbAgent)args.UserData;

                // if driver is enabled, device is linked up, 
                // perform reconnection and  status is connected or link down
                if (agent.TargetDevice.DeviceStatus == DeviceState.Enable && (agent.Status == PppAgentStatus.Connected || agent.Status == PppAgentStatus.RasLinkDown))
                {
                    PppLogger.RasTrace.Trace("RasCallback : Ras Disconnected.");

                    agent.PostMessage(new RasDisconnectedMessage());
                }
            }
            catch (Exception ex)
            {
                // Do not throw exception here
            }
        }

        /// <summary>
        /// Failed callback method on RAS status changed.
        /// </summary>
        /// <param name="args">callback event args</param>
        protected override void RasFailedCallback(RasCallbackArgs args)
        {
            try
            {
                PppLogger.RasTrace.Trace("RasCallback : Ras Failed.");

                PppUsbAgent agent = (PppUsbAgent)args.UserData;

                // if driver is enabled, device is linked up,
                // perform reconnection and status is link down (after connection successed once.)
                if (agent.TargetDevice.DeviceStatus == DeviceState.Enable && agent.Status == PppAgentStatus.RasLinkDown)
                {
                    agent.PostMessage(new RasFailedMessage(args));
                }
            }
            catch (Exception ex)
            {
                // Do not throw exception here
            }
        }
    }
}
