/*
 * Abstract serial agent built on AgentBase for serial agent states. Its properties read through to
 * the context by casting mContext to SerialAgentContextBase. The ISerialAgent members are explicit
 * implementations that forward to the base class's thread control, terminate event and message
 * posting, so an agent is started, stopped and sent messages through an ISerialAgent reference.
 */
using System;
using System.Collections.Generic;
using Omron.Alranor.Modules.Device;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// Serialエージェントの抽象クラス
    /// </summary>
    public abstract class SerialAgentBase : AgentBase<ISerialAgentState>, ISerialAgent
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected SerialAgentBase(AgentContextBase<ISerialAgentState> context)
            : base(context)
        {
            #region Preconditions
            // This check runs only after base(context) has already received the value, so the base
            // constructor sees a null context before the exception is thrown.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            #endregion
        }

        #region プロパティ

        /// <summary>
        /// ブリッジで発生したエラー情報のGet/Set
        /// </summary>
        public SerialException Error
        {
            // Each of these properties casts mContext, so a context that is not a
            // SerialAgentContextBase makes the property throw InvalidCastException on access
            // rather than at construction.
            get { return ((SerialAgentContextBase)mContext).Error; }
            set { ((SerialAgentContextBase)mContext).Error = value; }
        }

        /// <summary>
        /// SerialAgentステータスを返す
        /// </summary>
        public SerialAgentStatus Status
        {
            get
            {
                // The current state is cast to SerialAgentStateBase; if its class does not
                // override State, reading Status throws NotSupportedException.
                return ((SerialAgentStateBase)((SerialAgentContextBase)mContext).CurrentState).State;
            }
        }

        /// <summary>
        /// Agent 名を取得します。
        /// </summary>
        public string AgentName
        {
            get { return ((SerialAgentContextBase)mContext).AgentName; }
        }

        /// <summary>
        /// グループ名を取得します。
        /// </summary>
        public string Group
        {
            get { return ((SerialAgentContextBase)mContext).Group; }
        }

        /// <summary>
        /// Agent が持つ、USB デバイスとのコネクションを取得します。
        /// </summary>
        public ISerialConnection Connection
        {
            get { return ((SerialAgentContextBase)mContext).Connection; }
        }

        /// <summary>
        /// Agent が抱える USB デバイスを取得します。
        /// </summary>
        public IUsbDevice TargetDevice
        {
            get { return ((SerialAgentContextBase)mContext).TargetDevice; }
        }

        /// <summary>
        /// Agent が抱えるユーザのリストを取得します。
        /// </summary>
        public List<Guid> Users
        {
            get { return ((SerialAgentContextBase)mContext).Users; }
        }
        #endregion

        #region メソッド

        #region IDisposable メンバ

        /// <summary>
        /// コンテクストをゴミ回収の対象から除外する。
        /// </summary>
        public override void Dispose(bool disposing)
        {
            // Runs the base Dispose(bool) first and then the parameterless Dispose, which calls
            // base.Dispose(), so both base disposal paths run on every call.
            base.Dispose(disposing);
            Dispose();
        }

        /// <summary>
        /// リソース開放
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #region ISerialAgent メンバ

        /// <summary>
        /// エージェントスレッドの終了イベントを取得します。
        /// </summary>
        System.Threading.ManualResetEvent ISerialAgent.TerminateEvent
        {
            // These explicit implementations expose the base class's thread members only through
            // ISerialAgent, so a reference typed as the concrete agent does not reach them under
            // these names.
            get { return base.TerminateEvent; }
        }

        /// <summary>
        /// エージェントスレッドの状態を取得します。
        /// </summary>
        System.Threading.ThreadState ISerialAgent.ThreadState
        {
            get { return base.ThreadState; }
        }

        /// <summary>
        /// エージェント スレッドを開始します。
        /// </summary>
        void ISerialAgent.Start()
        {
            base.Start();
        }

        /// <summary>
        /// エージェント スレッドを終了します。
        /// </summary>
        void ISerialAgent.Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// エージェント スレッドを中断します。 
        /// </summary>
        void ISerialAgent.Abort()
        {
            base.Abort();
        }

        /// <summary>
        /// メッセージを送信します。
        /// </summary>
        void ISerialAgent.PostMessage(IMessage msg)
        {
            // Hands the message to the base class's PostMessage; for example, a RequestMessage
            // arrives with EventType set to the Request ID and its SerialAsyncResult in Args.
            base.PostMessage(msg);
        }
        #endregion

        #endregion
    }
}
