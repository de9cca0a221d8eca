/*
 * Defines the exception raised by the serial communication component and the error record it
 * carries. Each public constructor builds or accepts an ErrorInformation holding a main code, a
 * subsystem code, a detail code and a message. It then derives a StatusCode from those codes and
 * writes a warning to a shared trace source. GetObjectData and the protected constructor write and
 * read the same named values, so the exception keeps its codes and status through runtime
 * serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// シリアル通信コンポーネント用例外クラス
    /// </summary>
    [Serializable()]
    public class SerialException : ApplicationException
    {
        #region フィールド
        /// <summary>
        /// Base of the service's own detail codes (ExceptionCodeSeed | 0x302 is ServiceError.WcfService).
        /// </summary>
        public const uint ExceptionCodeSeed = 0;

        /// <summary>
        /// ログ出力対象
        /// </summary>
        private static readonly SerialExceptionTrace Logger = new SerialExceptionTrace("Serial_Exception");
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Status is mapped from the codes. Only subsystem Agent (1) with a detail other than
        /// MoveNextState gives a specific status. For example, subCode 1 with detail 521 gives
        /// StatusCode.Timeout, while subCode 1 with detail 1025, or subCode 0, leaves Unknown. The
        /// cast does not check that detail is a defined StatusCode member.
        /// </summary>
        public SerialException(uint subCode, uint detail, string message)
            : base(message)
        {
            this.ErrorInfo = new ErrorInformation(subCode, detail, message);
            this.Status = StatusCode.Unknown;
            if (subCode == (int)SubCode.Agent && detail != (uint)AgentError.MoveNextState)
            {
                this.Status = (StatusCode)detail;
            }
            Logger.TraceWarning(message);
        }

        public SerialException(uint subCode, uint detail, Exception ex)
            : base(ex.Message, ex)
        {
            // The stored message joins the inner exception's message, source and stack trace in
            // labelled sections, so ErrorInfo.Message differs from this exception's own Message,
            // which is just ex.Message.
            this.ErrorInfo = new ErrorInformation(subCode, detail, "[Message]\n" + ex.Message + "\n\n[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace);
            this.Status = StatusCode.Unknown;
            if (subCode == (int)SubCode.Agent && detail != (uint)AgentError.MoveNextState)
            {
                this.Status = (StatusCode)detail;
            }

            // イベントログ出力
            Logger.TraceWarning("[Message]\n" + ex.Message + "\n\n[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace);
        }

        public SerialException(uint subCode, uint detail, string message, Exception ex)
            : base(message, ex)
        {
            // The stored text carries the inner source and stack trace, while the trace written
            // below stops after the inner message.
            this.ErrorInfo = new ErrorInformation(subCode, detail, message + "\n\n[Message]\n" + ex.Message + "\n\n[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace);
            this.Status = StatusCode.Unknown;
            if (subCode == (int)SubCode.Agent && detail != (uint)AgentError.MoveNextState)
            {
                this.Status = (StatusCode)detail;
            }

            // イベントログ出力
            Logger.TraceWarning(message + "\n\n[Message]\n" + ex.Message);
        }

        /// <summary>
        /// Adopts the given record as is, including its MainCode, and derives Status from its
        /// SubCode and DetailCode by the same rule as the other constructors.
        /// </summary>
        public SerialException(ErrorInformation info)
            : base(info.Message)
        {
            this.ErrorInfo = info;
            this.Status = StatusCode.Unknown;
            if (info.SubCode == (int)SubCode.Agent && info.DetailCode != (uint)AgentError.MoveNextState)
            {
                this.Status = (StatusCode)info.DetailCode;
            }

            // イベントログ出力
            Logger.TraceWarning("[Message]\n" + info.Message);
        }

        protected SerialException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Rebuilds the record from the keys GetObjectData writes. MainCode is set afterwards
            // because the ErrorInformation constructor always puts 0x81 there. No trace is written
            // on this path.
            this.ErrorInfo = new ErrorInformation(info.GetUInt32("ErrorInfo.SubCode"), info.GetUInt32("ErrorInfo.DetailCode"), info.GetString("ErrorInfo.Message"));
            this.ErrorInfo.MainCode = info.GetUInt32("ErrorInfo.MainCode");
            this.Status = (StatusCode)info.GetValue("Status", typeof(StatusCode));
        }
        #endregion

        /// <summary>
        /// These key names must match the ones the protected constructor reads back, or
        /// deserialization cannot find them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorInfo.MainCode", this.ErrorInfo.MainCode);
            info.AddValue("ErrorInfo.SubCode", this.ErrorInfo.SubCode);
            info.AddValue("ErrorInfo.DetailCode", this.ErrorInfo.DetailCode);
            info.AddValue("ErrorInfo.Message", this.ErrorInfo.Message);
            info.AddValue("Status", this.Status, typeof(StatusCode));
        }

        #region プロパティ
        /// <summary>
        /// エラー情報
        /// </summary>
        [DataMember()]
        public ErrorInformation ErrorInfo { get; set; }
        /// <summary>
        /// 通信エラーステータス
        /// </summary>
        [DataMember()]
        public StatusCode Status { get; set; }
        #endregion

        /// <summary>
        /// トレース出力用
        /// </summary>
        private class SerialExceptionTrace : CustomTraceSource
        {
            /// <summary>
            /// If the environment variable is unset, its null value concatenates as empty, which
            /// leaves the relative path Tracing\Serial.
            /// </summary>
            public SerialExceptionTrace(string name) : base(name, true)
            {
                // 通信モジュールのインストール先格納場所
                string dataPath = Environment.GetEnvironmentVariable(@"HKLM_Software_Omron", EnvironmentVariableTarget.Machine) + @"Tracing\Serial";
                base.LoadConfig(dataPath);
            }
        }
    }

    /// <summary>
    /// エラー情報
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DataContract()]
    public class ErrorInformation
    {
        #region コンストラクタ
        public ErrorInformation(uint subCode, uint detailCode, string message)
        {
            // Every record built here starts with main code 0x81, and only the setter or
            // deserialization changes it.
            this.MainCode = 0x81;
            this.SubCode = subCode;
            this.DetailCode = detailCode;
            this.Message = message;
        }
        #endregion

        #region プロパティ
        [DataMember()]
        public uint MainCode { get; set; }
        [DataMember()]
        public uint SubCode { get; set; }
        [DataMember()]
        public uint DetailCode { get; set; }
        [DataMember()]
        public string Message { get; set; }
        #endregion
    }
}
