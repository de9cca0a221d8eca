/*
 * Base class for the states of a serial agent, built on a required context. Every event handler is
 * an empty default, so a subclass overrides only the events its state reacts to. State and
 * StateName throw NotSupportedException unless a subclass overrides them, and Name forwards to
 * StateName, so Name throws in the same case.
 */
using System;

namespace Omron.Alranor.Modules.Serial
{
    public abstract class SerialAgentStateBase : ISerialAgentState
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected SerialAgentStateBase(SerialAgentContextBase context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            this.context = context;
        }

        /// <summary>
        /// Protected and not readonly, so subclasses can read it and could reassign it after the
        /// constructor's null check.
        /// </summary>
        protected SerialAgentContextBase context;

        /// <summary>
        /// SerialAgentステータスを返す
        /// </summary>
        public virtual SerialAgentStatus State
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// ステータス名を返す
        /// </summary>
        public virtual string StateName
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// USB削除時に呼ばれるハンドラ
        /// </summary>
        public virtual void OnUninstalled()
        {
        }

        /// <summary>
        /// 切断時の動作
        /// </summary>
        public virtual void OnDisconnected()
        {
        }

        /// <summary>
        /// 通信状態受付開始時の動作
        /// </summary>
        public virtual void OnAccepted()
        {
        }

        /// <summary>
        /// 通信状態受付拒否時の動作
        /// </summary>
        public virtual void OnRejected()
        {
        }

        /// <summary>
        /// オープン要求
        /// </summary>
        public virtual void OnOpen(SerialAsyncResult args)
        {
        }

        /// <summary>
        /// クローズ要求
        /// </summary>
        public virtual void OnClose(SerialAsyncResult args)
        {
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        public virtual void OnRequest(SerialAsyncResult args)
        {
        }

        public string Name
        {
            get { return StateName; }
        }
    }
}
