/*
 * Messages posted to an agent. EventType selects the handler registered in the agent's context,
 * Args are the handler's arguments (null for none). A message that could not be dispatched, or
 * that is still queued when its agent stops, is disposed with Dispose(true); an async message then
 * aborts the result it carries, so whoever waits on it is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Omron.Alranor.Modules.ServiceFrameworks
{
    public interface IMessage
    {
        int EventType { get; }

        object[] Args { get; }

        void Dispose(bool disposing);
    }

    public interface IAsyncMessage : IMessage
    {
        MessageAsyncResult AsyncResult { get; }
    }

    public abstract class MessageBase : IDisposable
    {
        protected bool mIsDisposed;

        protected MessageBase()
        {
        }

        protected MessageBase(object state)
        {
        }

        public virtual void Dispose(bool disposing)
        {
            mIsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public abstract class AsyncMessageBase : MessageBase
    {
        private readonly MessageAsyncResult mAsyncResult;

        protected AsyncMessageBase(MessageAsyncResult asyncResult)
        {
            mAsyncResult = asyncResult;
        }

        public MessageAsyncResult AsyncResult
        {
            get { return mAsyncResult; }
        }

        /// <summary>
        /// A result not yet completed is aborted, so its waiter does not wait for ever.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && mAsyncResult != null)
                {
                    mAsyncResult.OnAborted();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// The FIFO queue of an agent. Posting never blocks; once the agent has stopped, posting throws
    /// InvalidOperationException and the caller keeps the message.
    /// </summary>
    public class MessageQueue
    {
        private readonly Queue<IMessage> mQueue = new Queue<IMessage>();
        private bool mClosed;

        public void PostMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }
            Enqueue(msg);
        }

        /// <summary>
        /// Queues the end mark (null) behind the messages already posted and refuses later ones.
        /// </summary>
        internal void Stop()
        {
            lock (mQueue)
            {
                if (!mClosed)
                {
                    mQueue.Enqueue(null);
                    mClosed = true;
                    Monitor.Pulse(mQueue);
                }
            }
        }

        internal IMessage Take()
        {
            lock (mQueue)
            {
                while (mQueue.Count == 0)
                {
                    Monitor.Wait(mQueue);
                }
                return mQueue.Dequeue();
            }
        }

        /// <summary>
        /// Closes the queue and hands back what is left in it.
        /// </summary>
        internal IMessage[] Close()
        {
            lock (mQueue)
            {
                mClosed = true;
                IMessage[] rest = mQueue.ToArray();
                mQueue.Clear();
                return rest;
            }
        }

        private void Enqueue(IMessage msg)
        {
            lock (mQueue)
            {
                if (mClosed)
                {
                    throw new InvalidOperationException("The agent has stopped.");
                }
                mQueue.Enqueue(msg);
                Monitor.Pulse(mQueue);
            }
        }
    }

    /// <summary>
    /// Sub-code of exceptions raised by the services themselves.
    /// </summary>
    public enum ExceptionSeed
    {
        CustomError = 0
    }
}
