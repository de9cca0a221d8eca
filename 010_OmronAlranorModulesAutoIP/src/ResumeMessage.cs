/*
 * Carries a resume event to an agent, holding the async result that the state completes when its
 * resume handling is done.
 */
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.AutoIP
{
    public class ResumeMessage : AsyncMessageBase, IAsyncMessage, IMessage
    {
        public ResumeMessage(MessageAsyncResult asyncResult)
            : base(asyncResult) {}
        int IMessage.EventType
        {
            get
            {
                return (int) AutoIpEventType.Resume;
            }
        }

        object[] IMessage.Args
        {
            get
            {
                // The single argument matches the OnResume(MessageAsyncResult) handler registered
                // for the Resume event type.
                return new object[] {
                    this.AsyncResult
                };
            }
        }
        public override void Dispose(bool disposing)
        {
              AutoIpLogger.MessageTrace.Trace("ResumeMessage.Dispose()");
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
