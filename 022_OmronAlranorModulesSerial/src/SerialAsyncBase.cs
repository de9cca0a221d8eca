/*
 * Internal messages posted to an agent. Request and Open messages each carry one
 * SerialAsyncResult, which they expose as the only element of Args, and they report their message
 * ID through EventType. UninstalledMessage has no payload. When a message derived from
 * SerialAsyncBase is disposed with disposing true, it aborts the result it carries.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    public abstract class SerialAsyncBase : MessageBase
    {
        private readonly SerialAsyncResult mAsyncResult;

        protected SerialAsyncBase(SerialAsyncResult asyncResult)
        {
            mAsyncResult = asyncResult;
        }

        public SerialAsyncResult AsyncResult
        {
            get { return mAsyncResult; }
        }

        /// <summary>
        /// The finally block marks the message disposed even if OnAborted throws, and it also does
        /// so when disposing is false.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    mAsyncResult.OnAborted();
                }
            }
            finally
            {
                mIsDisposed = true;
            }
        }
    }

    public class RequestMessage : SerialAsyncBase, IMessage
    {
        private readonly object[] args;

        public RequestMessage(SerialAsyncResult async) : base(async)
        {
            // This check runs after the base constructor has already stored the value, because
            // base(...) executes before the constructor body.
            if (async == null)
            {
                throw new ArgumentNullException("async");
            }
            args = new object[] { AsyncResult };
        }

        int IMessage.EventType
        {
            get { return (int)AgentEventType.Request; }
        }

        object[] IMessage.Args
        {
            get { return args; }
        }
    }

    public class UninstalledMessage : MessageBase, IMessage
    {
        #region IMessage メンバ

        int IMessage.EventType
        {
            get { return (int)AgentEventType.Uninstalled; }
        }

        object[] IMessage.Args
        {
            // Args is null here, not an empty array, so code that reads Args must handle null.
            get { return null; }
        }

        #endregion
    }

    public class OpenMessage : SerialAsyncBase, IMessage
    {
        private readonly object[] args;

        public OpenMessage(SerialAsyncResult async) : base(async)
        {
            if (async == null)
            {
                throw new ArgumentNullException("async");
            }
            args = new object[] { AsyncResult };
        }

        int IMessage.EventType
        {
            get { return (int)AgentEventType.Open; }
        }

        object[] IMessage.Args
        {
            get { return args; }
        }
    }
}
