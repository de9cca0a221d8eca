/*
 * Data the service returns to a client: the response bytes, error information and a sequential ID.
 * A new instance has a null buffer, a null error and an ID of -1 until these are set.
 */
using System;
using Omron.Alranor.Modules.ServiceFrameworks;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// 応答情報
    /// サービスからクライアントに返却される。
    /// </summary>
    public class ResponseData : IDisposable
    {
        /// <summary>
        /// 応答データ
        /// </summary>
        public byte[] Buffer
        {
            get;
            set;
        }

        /// <summary>
        /// エラー情報
        /// </summary>
        public ErrorInformation Error
        {
            get;
            set;
        }

        /// <summary>
        /// 送信識別番号
        /// </summary>
        public int SequentialID
        {
            get;
            set;
        }

        #region インターフェース

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ResponseData()
        {
            this.Buffer = null;
            this.Error = null;
            this.SequentialID = -1;
        }

        /// <summary>
        /// メンバシャローコピー
        /// </summary>
        public ResponseData Clone()
        {
            // MemberwiseClone copies references, so the clone shares the same byte array and
            // ErrorInformation object; disposing one instance nulls only its own fields.
            return (ResponseData)(this.MemberwiseClone());
        }

        /// <summary>
        /// リソース開放
        /// </summary>
        public void Dispose()
        {
            Logger.ConnectionTrace.Trace("ResponseData : Dispose()");
            // Dispose only drops references; nothing stops the instance from being used or filled
            // again afterwards.
            Buffer = null;
            Error = null;
            GC.SuppressFinalize(this);
        }

        #endregion インターフェース
    }
}
