/*
 * Results of the operations a WCF thread hands to an agent: the WCF thread waits on
 * AsyncWaitHandle (or gets the callback), the agent's state completes the result later.
 */
using System;
using System.Threading;

namespace Omron.Alranor.Modules.ServiceFrameworks
{
    public class AsyncResult : IAsyncResult, IDisposable
    {
        private readonly AsyncCallback mCallback;
        private readonly object mState;
        private readonly ManualResetEvent mEvent = new ManualResetEvent(false);
        private bool mCompleted;
        private bool mDisposed;

        public AsyncResult(AsyncCallback callback, object state)
        {
            mCallback = callback;
            mState = state;
        }

        public object AsyncState
        {
            get { return mState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return mEvent; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { lock (mEvent) { return mCompleted; } }
        }

        /// <summary>
        /// Marks the operation complete, signals the wait handle, then calls the callback; only
        /// the first call counts, and a call after Dispose does nothing.
        /// </summary>
        public virtual void OnCompleted()
        {
            lock (mEvent)
            {
                if (mCompleted || mDisposed)
                {
                    return;
                }
                mCompleted = true;
                mEvent.Set();
            }
            if (mCallback != null)
            {
                mCallback(this);
            }
        }

        public void Dispose()
        {
            lock (mEvent)
            {
                if (mDisposed)
                {
                    return;
                }
                mDisposed = true;
            }
            mEvent.Close();
        }
    }

    public enum MessageResult
    {
        Doing,
        Success,
        Aborted
    }

    public class MessageAsyncResult : AsyncResult
    {
        private readonly object mLock = new object();
        private MessageResult mResult = MessageResult.Doing;
        private string mErrorMessage;
        private int mErrorCode;

        public MessageAsyncResult(AsyncCallback callback, object state)
            : base(callback, state)
        {
        }

        public MessageResult Result
        {
            get { lock (mLock) { return mResult; } }
        }

        /// <summary>
        /// The message given to OnAborted(message, error), or null.
        /// </summary>
        public string ErrorMessage
        {
            get { lock (mLock) { return mErrorMessage; } }
        }

        /// <summary>
        /// The error given to OnAborted(message, error), or 0.
        /// </summary>
        public int ErrorCode
        {
            get { lock (mLock) { return mErrorCode; } }
        }

        public override void OnCompleted()
        {
            Finish(MessageResult.Success, null, 0);
        }

        public void OnAborted()
        {
            Finish(MessageResult.Aborted, null, 0);
        }

        public void OnAborted(string message, int error)
        {
            Finish(MessageResult.Aborted, message, error);
        }

        private void Finish(MessageResult result, string message, int error)
        {
            lock (mLock)
            {
                if (mResult != MessageResult.Doing)
                {
                    return;
                }
                mResult = result;
                mErrorMessage = message;
                mErrorCode = error;
            }
            base.OnCompleted();
        }
    }
}
