/*
 * Defines two data contracts carried over WCF. ErrorInformation is declared by the host contract
 * as fault detail and as GetError's result, and PppEventArgs carries an agent name and status to
 * subscribers. Their DataMember properties have setters because the data contract serializer
 * assigns members through them when it rebuilds an object. It does not run the constructors, so a
 * deserialized ErrorInformation takes MainCode from the message rather than from the constructor's
 * 0x80.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPPの処理中に発生したエラー情報を保持するクラスです。
    /// </summary>
    [DataContract]
    public class ErrorInformation
    {
        private uint mainCode;
        private uint subCode;
        private uint detailCode;
        private string message;

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.ErrorInformation"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="subCode">エラーが発生したレイヤーを示すサブエラーコード。</param>
        /// <param name="detailCode">エラーの内容を示す詳細エラーコード</param>
        /// <param name="message">エラーの内容の文字列表現</param>
        public ErrorInformation(uint subCode, uint detailCode, string message)
        {
            // MainCode is fixed at 0x80 for every instance created here; only the sub and detail
            // codes vary, e.g. SubCode.Service (1) with ServiceError.SettingFileNotFound (0x101).
            this.mainCode = 0x80;
            this.subCode = subCode;
            this.detailCode = detailCode;
            this.message = message;
        }

        /// <summary>
        /// メインエラーコードを取得、設定します。
        /// </summary>
        [DataMember]
        public uint MainCode
        {
            get
            {
                return this.mainCode;
            }
            set
            {
                this.mainCode = value;
            }
        }

        /// <summary>
        /// サブエラーコードを取得、設定します。
        /// </summary>
        [DataMember]
        public uint SubCode
        {
            get
            {
                return this.subCode;
            }
            set
            {
                this.subCode = value;
            }
        }

        /// <summary>
        /// 詳細エラーコードを取得、設定します。
        /// </summary>
        [DataMember]
        public uint DetailCode
        {
            get
            {
                return this.detailCode;
            }
            set
            {
                this.detailCode = value;
            }
        }

        /// <summary>
        /// メッセージを取得、設定します。
        /// </summary>
        [DataMember]
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
    }

    /// <summary>
    /// 一般的なイベント引数を保持します。
    /// </summary>
    [DataContract]
    public class PppEventArgs : System.EventArgs
    {
        private string name;
        private PppAgentStatus status;

        /// <summary>
        /// <see cref="Omron.Alranor.Modules.Ppp.PppEventArgs"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="name">イベントが発生したエージェントの名前。</param>
        /// <param name="status">エージェントの状態。</param>
        public PppEventArgs(string name, PppAgentStatus status)
        {
            // MoveNextState passes the RAS entry name here, not AgentName, together with the new
            // state's State value.
            this.name = name;
            this.status = status;
        }

        /// <summary>
        /// イベントが発生したエージェントの名前を取得,設定します。
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return this.name;
            }
            // Protected, so outside code cannot change the name after construction; the serializer
            // can still assign it when deserializing, and the same holds for Status.
            protected set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// エージェントの状態を取得,設定します。
        /// </summary>
        [DataMember]
        public PppAgentStatus Status
        {
            get
            {
                return this.status;
            }
            protected set
            {
                this.status = value;
            }
        }
    }
}
