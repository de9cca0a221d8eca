/*
 * The service's WCF side: the API (AutoIpService) answers from the agents and hands Activate,
 * Inactivate, Suspend and Resume to an agent as a message, waiting until its state completes or
 * aborts it (an abort or a missing agent comes back as FaultException<AutoIpOperationAbort>); the
 * subscription service keeps the subscribers' callbacks; the publisher calls them on each state change.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AutoIpService : IAutoIpService
    {
        /// <summary>
        /// How long an operation waits for the agent (a suspend may wait out the address request's
        /// 1 s join).
        /// </summary>
        private const int OperationTimeout = 30000;

        public AutoIpServiceState GetState()
        {
            return ServiceInfo.State;
        }

        public string[] GetAutoIpAgentIDs()
        {
            lock (ServiceInfo.SettingSync)
            {
                return AutoIPAgent.AllAgent.Keys.ToArray();
            }
        }

        public AutoIpAgentInfo GetAutoIpAgentInfo(string id)
        {
            return GetAgent(id).AgentInfo;
        }

        public void Activate(string id)
        {
            AutoIPAgent agent = GetAgent(id);
            SetActive(agent, true);
            MessageAsyncResult result = new MessageAsyncResult(null, null);
            Run(agent, new ResumeMessage(result), result);
        }

        public void Inactivate(string id)
        {
            AutoIPAgent agent = GetAgent(id);
            SetActive(agent, false);
            MessageAsyncResult result = new MessageAsyncResult(null, null);
            Run(agent, new SuspendMessage(result, AutoIpError.MaskedIPAddress), result);
        }

        public void Suspend(string id)
        {
            AutoIPAgent agent = GetAgent(id);
            MessageAsyncResult result = new MessageAsyncResult(null, null);
            Run(agent, new SuspendMessage(result, AutoIpError.NoError), result);
        }

        public void Resume(string id)
        {
            AutoIPAgent agent = GetAgent(id);
            MessageAsyncResult result = new MessageAsyncResult(null, null);
            Run(agent, new ResumeMessage(result), result);
        }

        private static AutoIPAgent GetAgent(string id)
        {
            AutoIPAgent agent;
            lock (ServiceInfo.SettingSync)
            {
                if (id != null && AutoIPAgent.AllAgent.TryGetValue(id, out agent))
                {
                    return agent;
                }
            }
            throw Fault(AutoIpError.NotFound, "No AutoIP agent for the adapter " + id + ".");
        }

        /// <summary>
        /// Sets the agent's Active flag and saves it with the adapter's setting.
        /// </summary>
        private static void SetActive(AutoIPAgent agent, bool active)
        {
            agent.Active = active;
            lock (ServiceInfo.SettingSync)
            {
                AutoIpInterface item;
                if (ServiceInfo.AutoIPInterfaces != null && ServiceInfo.AutoIPInterfaces.TryGetValue(agent.Id, out item))
                {
                    item.Active = active;
                    try
                    {
                        item.Save();
                    }
                    catch (Exception ex)
                    {
                        AutoIpLogger.WcfTrace.TraceWarning("Failed to save the interface setting: " + ex.Message);
                    }
                }
            }
        }

        private static void Run(AutoIPAgent agent, IMessage message, MessageAsyncResult result)
        {
            AutoIpLogger.WcfTrace.TraceInformation(message.GetType().Name + " to " + agent.Id);
            try
            {
                agent.PostMessage(message);
            }
            catch (InvalidOperationException ex)
            {
                message.Dispose(true);
                throw Fault(AutoIpError.ServiceInactive, ex.Message);
            }
            if (!result.AsyncWaitHandle.WaitOne(OperationTimeout))
            {
                throw Fault(AutoIpError.ServiceInactive, "The AutoIP agent did not answer in time.");
            }
            if (result.Result == MessageResult.Aborted)
            {
                AutoIpOperationAbort abort = new AutoIpOperationAbort { Error = result.ErrorCode, Message = result.ErrorMessage ?? "The operation was aborted." };
                throw new FaultException<AutoIpOperationAbort>(abort, abort.Message);
            }
        }

        private static FaultException<AutoIpOperationAbort> Fault(AutoIpError error, string message)
        {
            return new FaultException<AutoIpOperationAbort>(new AutoIpOperationAbort { Error = (int)error, Message = message }, message);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class AutoIpSubscriptionService : SubscriptionManager<IAutoIpEvents>, IAutoIpSubscriptionService
    {
    }

    public class AutoIpPublishService : PublishService<IAutoIpEvents>, IAutoIpEvents
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMoveNextState(string id, AutoIPState before, AutoIPState after)
        {
            FireEvent(id, before, after);
        }
    }
}
