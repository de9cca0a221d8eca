using System;

namespace Omron.Alranor.Modules.AutoIP
{
    /// <summary>
    /// Auto IP Setting Service に起因する例外
    /// </summary>
    public class AutoIpServiceException : InvalidOperationException {

        /// <summary>
        /// Service のエラー状態
        /// </summary>
        private ServiceErrorStatus mErrorStatus;

        /// <summary>
        /// Exception
        /// </summary>
        /// <param name="status">AutoIP Service のエラー状態</param>
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">InnerException</param>
        public AutoIpServiceException(ServiceErrorStatus status, string message, Exception innerException)
            : base(message, innerException) {
            mErrorStatus = status;
        }

        /// <summary>
        /// Service のエラー状態
        /// </summary>
        public ServiceErrorStatus ErrorStatus {
            get {
                return mErrorStatus;
            }
        }
    }

    /// <summary>
    /// Auto IP Agent に起因する例外
    /// </summary>
    public class AutoIpAgentException : InvalidOperationException {

        /// <summary>
        /// Operation detail
        /// </summary>
        private int mDetail;

        /// <summary>
        /// Exception
        /// </summary>
        /// <param name="detail">Operation detail</param>
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">InnerException</param>
        public AutoIpAgentException(int detail, string message, Exception innerException)
            : base(message, innerException) {
            mDetail = detail;
        }

        /// <summary>
        /// Operation detail
        /// </summary>
        public int Detail {
            get {
                return mDetail;
            }
        }
    }
    /// <summary>
    /// Auto IP Network IF に起因する例外
    /// </summary>
    public class AutoIpNetworkException : InvalidOperationException {

        /// <summary>
        /// Network IF のエラー状態
        /// </summary>
        private NetworkErrorStatus mErrorStatus;

        /// <summary>
        /// Exception
        /// </summary>
        /// <param name="status">Network IF のエラー状態</param>
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">InnerException</param>
        public AutoIpNetworkException(NetworkErrorStatus status, string message, Exception innerException)
            : base(message, innerException) {
            mErrorStatus = status;
        }

        /// <summary>
        /// Network IF のエラー状態
        /// </summary>
        public NetworkErrorStatus ErrorStatus {
            get {
                return mErrorStatus;
            }
        }
    }
}
