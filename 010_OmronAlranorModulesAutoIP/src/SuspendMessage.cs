/*
 * Carries a suspend event to an agent, along with the async result to complete and the error code
 * passed to the state.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    public class SuspendMessage : AsyncMessageBase, IAsyncMessage
    {
        private AutoIpError mError;

        public SuspendMessage(MessageAsyncResult asyncResult, AutoIpError err)
            : base(asyncResult)
        {
            this.mError = err;
        }

        public int EventType
        {
            get
            {
                return (int) AutoIpEventType.Suspend;
            }
        }

        public object[] Args
        {
            get
            {
                // The argument order (async result, then error) matches the parameters of
                // OnSuspend(MessageAsyncResult, AutoIpError).
                return new object[] {
                    this.AsyncResult,
                    this.mError
                };
            }
        }

        public override void Dispose(bool disposing)
        {
              AutoIpLogger.MessageTrace.Trace("SuspendMessage.Dispose()");
              base.Dispose(disposing);
        }

        MessageAsyncResult IAsyncMessage.AsyncResult
        {
            get
            {
                return base.AsyncResult;
            }
        }
    }
}
