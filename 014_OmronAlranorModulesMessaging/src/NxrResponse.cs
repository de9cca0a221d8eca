/*
 * Holds the bytes returned by one serial request, together with the timeout used for it. It
 * exposes them as an uppercase hex string or as a copied byte array. The constructor rejects a
 * null buffer and a timeout that is neither positive nor -1, and the timeout cannot be changed
 * afterwards. Stream readers are not offered. Close and Dispose only write a trace entry, because
 * the object holds nothing but the array.
 */
using System;
using System.Linq;
using System.Text;

namespace Omron.Alranor.Modules.Messaging
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Class to acquire response from controller
    /// </summary>
    /// ------------------------------------------------------------------------
    public class NxrResponse : IResponse
    {
        #region Field

        /// <summary>
        /// Holds the array passed to the constructor, not a copy; GetBytes makes the copy when
        /// handing it out.
        /// </summary>
        private byte[] mResponseData;
        private Int32 mTimeout = NxrSystem.DefaultTimeout;

        #endregion

        #region Methods

        /// --------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="responseData"></param>
        /// <param name="timeout"></param>
        /// --------------------------------------------------------------------
        public NxrResponse(Byte[] responseData, Int32 timeout)
        {
            // A byte array is formatted by its type name here, so the trace shows System.Byte[]
            // rather than the contents.
            NxrTrace.TraceSource.Trace(string.Format("NxrResponse({0},{1})", responseData, timeout));
            if (responseData == null)
            {
                throw new System.ArgumentNullException();
            }

            // Same range rule as NxrConnection.Timeout: -1 or any positive value.
            if ((timeout <= 0) && (timeout != -1))
            {
                throw new System.ArgumentOutOfRangeException();
            }

            mResponseData = responseData;
            mTimeout = timeout;
        }

        #endregion

        #region Interfaces

        #region IResponse

        #region Property
        /// --------------------------------------------------------------------
        /// <summary>
        /// Content length
        /// </summary>
        /// --------------------------------------------------------------------
        public long ContentLength
        {
            // Counts raw bytes, so it is half the length of the string GetString returns.
            get { return (long)mResponseData.Length; }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Timeout
        /// </summary>
        /// --------------------------------------------------------------------
        public Int32 Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                // The timeout is fixed at construction, so any attempt to set it throws.
                throw new System.NotSupportedException();
            }
        }
        #endregion

        #region Method
        /// --------------------------------------------------------------------
        /// <summary>
        /// Acquire BinaryReader
        /// </summary>
        /// --------------------------------------------------------------------
        /// <exception cref="System.NotSupportedException">thrown always</exception>-
        public System.IO.BinaryReader GetBinaryReader()
        {
            throw new System.NotSupportedException();
        }
        /// --------------------------------------------------------------------
        /// <summary>
        /// Acquire StreamReader
        /// </summary>
        /// --------------------------------------------------------------------
        /// <exception cref="System.NotSupportedException">thrown always</exception>-
        public System.IO.StreamReader GetStreamReader()
        {
             throw new System.NotSupportedException();
        }
        /// --------------------------------------------------------------------
        /// <summary>
        /// Acquire StreamReader
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="encoding">encoding</param>
        /// <exception cref="System.NotSupportedException">thrown always</exception>
        public System.IO.StreamReader GetStreamReader(Encoding encoding)
        {
            throw new System.NotSupportedException();
        }
        
        /// --------------------------------------------------------------------
        /// <summary>
        /// Response Heximal
        /// </summary>
        /// --------------------------------------------------------------------
        public string GetString()
        {
            NxrTrace.TraceSource.Trace("NxrResponse.GetString()");
            string retStr = string.Empty;
            // Each byte becomes two uppercase hex digits with a leading zero, for example {0x0A,
            // 0xFF} gives "0AFF". An empty response gives an empty string.
            foreach (var h in mResponseData)
                retStr += h.ToString("X2");
            return retStr;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Response byte array data
        /// </summary>
        /// --------------------------------------------------------------------
        public byte[] GetBytes()
        {
            NxrTrace.TraceSource.Trace("NxrResponse.GetBtyes()");
            
            // Do not allow write from outside
            return (byte[])mResponseData.Clone();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Close
        /// </summary>
        /// --------------------------------------------------------------------

        public void Close()
        {
            NxrTrace.TraceSource.Trace("NxrResponse.Close()");
        }

        #endregion
        #endregion

        #region IDisposable

        /// --------------------------------------------------------------------
        /// <summary>
        /// Dispose
        /// </summary>
        /// --------------------------------------------------------------------
        public void Dispose()
        {
            NxrTrace.TraceSource.Trace("NxrResponse.Dispose()");
            // Dispose delegates to Close, so both have the same effect and either may be called
            // repeatedly.
            Close();
        }

        #endregion
        #endregion
    }
}
