/*
 * A state machine run on its own thread. The context holds the states (keyed by Name), the current
 * state, the map from event types to handler names and the agent's FIFO queue. The agent's thread
 * takes each posted message in turn and calls, by reflection, the handler registered for its
 * EventType on the current state with its Args.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Omron.Alranor.Modules.ServiceFrameworks
{
    public interface IAgentState
    {
        string Name { get; }
    }

    public abstract class AgentContextBase<TState> where TState : IAgentState
    {
        private readonly Dictionary<string, TState> mStates = new Dictionary<string, TState>();
        private readonly Dictionary<int, string> mHandlers = new Dictionary<int, string>();
        private readonly MessageQueue mMessageQueue = new MessageQueue();
        private readonly object mSyncRoot = new object();
        private TState mCurrentState;

        protected AgentContextBase()
        {
        }

        /// <summary>
        /// Lock of the agent's data; Monitor locks are re-entrant, so a handler may take it twice.
        /// </summary>
        public object SyncRoot
        {
            get { return mSyncRoot; }
        }

        public TState CurrentState
        {
            get { return mCurrentState; }
        }

        public MessageQueue MessageQueue
        {
            get { return mMessageQueue; }
        }

        public void AddAgentState(params IAgentState[] states)
        {
            foreach (IAgentState state in states)
            {
                mStates.Add(state.Name, (TState)state);
            }
        }

        /// <summary>
        /// Sets the first state directly: an override of MoveNextState may read CurrentState.
        /// </summary>
        public void SetInitialState(string name)
        {
            mCurrentState = GetState(name);
        }

        public void AddEventHandler(int eventType, string methodName)
        {
            mHandlers[eventType] = methodName;
        }

        /// <summary>
        /// Makes the named state current. The state left keeps living: states are singletons and
        /// are not disposed here.
        /// </summary>
        public virtual void MoveNextState(string stateName)
        {
            mCurrentState = GetState(stateName);
        }

        private TState GetState(string name)
        {
            TState state;
            if (!mStates.TryGetValue(name, out state))
            {
                throw new ArgumentException("Unknown agent state: " + name, "name");
            }
            return state;
        }

        /// <summary>
        /// Calls the handler of the message on the current state. False when no handler is
        /// registered or found, or when it threw (the exception is traced, not passed on).
        /// </summary>
        internal bool Dispatch(IMessage msg)
        {
            object state = mCurrentState;
            string name = null;
            try
            {
                if (state == null || !mHandlers.TryGetValue(msg.EventType, out name))
                {
                    Trace.TraceWarning("No handler for event {0}.", msg.EventType);
                    return false;
                }
                object[] args = msg.Args;
                int count = args == null ? 0 : args.Length;
                Type type = state.GetType();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                MethodInfo method = type.GetMethods(flags)
                    .Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
                if (method == null)
                {
                    Trace.TraceWarning("{0} has no handler {1}.", type.FullName, name);
                    return false;
                }
                method.Invoke(state, args);
                return true;
            }
            catch (Exception ex)
            {
                TargetInvocationException invocation = ex as TargetInvocationException;
                Trace.TraceError("{0}.{1}: {2}", state, name, invocation != null ? invocation.InnerException : ex);
                return false;
            }
        }
    }

    public abstract class AgentBase<TState> : IDisposable where TState : IAgentState
    {
        protected AgentContextBase<TState> mContext;
        private readonly Thread mThread;
        private readonly ManualResetEvent mTerminateEvent = new ManualResetEvent(false);

        protected AgentBase(AgentContextBase<TState> context)
        {
            mContext = context;
            mThread = new Thread(Run);
            mThread.IsBackground = true;
        }

        /// <summary>
        /// Set when the agent's thread has ended (or at Stop, when it never started).
        /// </summary>
        public ManualResetEvent TerminateEvent
        {
            get { return mTerminateEvent; }
        }

        public System.Threading.ThreadState ThreadState
        {
            get { return mThread.ThreadState; }
        }

        public void Start()
        {
            mThread.Start();
        }

        /// <summary>
        /// Ends the thread once the messages posted before this call are handled; messages posted
        /// later are refused.
        /// </summary>
        public void Stop()
        {
            mContext.MessageQueue.Stop();
            if ((mThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                foreach (IMessage rest in mContext.MessageQueue.Close())
                {
                    if (rest != null)
                    {
                        DisposeMessage(rest);
                    }
                }
                mTerminateEvent.Set();
            }
        }

        public void Abort()
        {
            mThread.Abort();
        }

        public void PostMessage(IMessage msg)
        {
            mContext.MessageQueue.PostMessage(msg);
        }

        /// <summary>
        /// Called with true by the agent's thread when it ends. Subclasses release their state here.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Does not call Dispose(bool): overrides of Dispose(bool) call Dispose().
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        private void Run()
        {
            try
            {
                IMessage msg;
                while ((msg = mContext.MessageQueue.Take()) != null)
                {
                    // A dispatched message is left alone: its result is completed later by the
                    // state. One that was not dispatched is disposed, which aborts its result.
                    if (!mContext.Dispatch(msg))
                    {
                        DisposeMessage(msg);
                    }
                }
            }
            finally
            {
                foreach (IMessage rest in mContext.MessageQueue.Close())
                {
                    if (rest != null)
                    {
                        DisposeMessage(rest);
                    }
                }
                try
                {
                    Dispose(true);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Agent dispose: {0}", ex);
                }
                mTerminateEvent.Set();
            }
        }

        private static void DisposeMessage(IMessage msg)
        {
            try
            {
                msg.Dispose(true);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Message dispose: {0}", ex);
            }
        }
    }
}
