/*
 * Async result for one serial operation. It carries the request inputs (agent name, client Guid,
 * protocol, parameters, timeout, request data) and the response. A private three-state field makes
 * completion one-shot: whichever of OnCompleted or OnAborted runs first moves it out of Doing and
 * signals the base result, and later calls do nothing.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    public class SerialAsyncResult : AsyncResult
    {
        #region enum Result

        private enum Result
        {
            Completed,
            Aborted,
            Doing
        }

        #endregion

        private Result result;
        public SerialAsyncResult( AsyncCallback callback, object state )
            : base( callback, state )
        {
            result = Result.Doing;
            AgentName = string.Empty;
            Protocol = string.Empty;
            // The timeout defaults to DateTime's zero value until a caller sets a real deadline.
            Timeout = new DateTime();
            Param = null;
            // Request and Response start non-null, so SerialConnectionBase can write
            // args.Response.Buffer and Error without checks.
            Request = new RequestData();
            Response = new ResponseData();
        }

        public string AgentName
        {
            get;
            set;
        }

        public Guid Guid
        {
            get;
            set;
        }

        public string Protocol
        {
            get;
            set;
        }

        public DateTime Timeout
        {
            get;
            set;
        }

        public SerialParameter Param
        {
            get;
            set;
        }

        public RequestData Request
        {
            get;
            set;
        }

        public ResponseData Response
        {
            get;
            set;
        }

        /// <summary>
        /// 完了通知を送信する
        /// </summary>
        public override void OnCompleted()
        {
            // A second completion, for example after an abort or an earlier error completion, is
            // ignored.
            if (result == Result.Doing)
            {
                result = Result.Completed;
                base.OnCompleted();
            }
        }

        /// <summary>
        /// 中断通知を送信する
        /// </summary>
        public virtual void OnAborted()
        {
            //既に処理を実行している場合は処理しない
            if( this.result != Result.Doing )
            {
                return;
            }
            this.result = Result.Aborted;
            // An abort signals waiters through the same base completion; only the private field
            // records that it was aborted.
            base.OnCompleted();
        }

    }
}
