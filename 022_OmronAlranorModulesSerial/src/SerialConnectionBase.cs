/*
 * Sends requests over a SerialPort and matches responses back to pending SerialAsyncResult objects
 * by sequential ID. Request gets the framed bytes from GetRequestData, registers the result in
 * asyncs under that ID, writes the bytes and sets asyncs.Notify. Two worker loops, OnResponse and
 * OnTimeout, wait on that event while the volatile thread flag is true. OnResponse parses a reply
 * through GetResponseData and passes it to asyncs.SetResponse, and OnTimeout checks for expired
 * requests. Close clears the flag, fails the pending results, wakes and joins both workers, and
 * then closes and disposes the port.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.IO.Ports;
using Omron.Alranor.Modules.Serial.Properties;

namespace Omron.Alranor.Modules.Serial
{
    public abstract partial class SerialConnectionBase : ISerialConnection
    {
        #region 固有定義

        /// <summary>
        /// The subclass builds the frame to send for args. Request reads SequentialID and Buffer
        /// from it and needs Buffer non-null for its Length. It then disposes the frame, which
        /// nulls Buffer and Parameters, so returning an object used elsewhere, such as
        /// args.Request, would clear that object too.
        /// </summary>
        protected abstract RequestData GetRequestData(SerialAsyncResult args);

        /// <summary>
        /// Called on the response thread each time Notify lets it pass, and returns one reply's
        /// sequential ID and bytes. The result is disposed after SetResponse. An IOException thrown
        /// here stops the response loop and clears the pending requests with FailedReading.
        /// </summary>
        protected abstract ResponseData  GetResponseData();

        #endregion

        #region フィールド宣言

        /// <summary>
        /// The single port shared by Write, Read, the line-setting properties and Close. Close
        /// disposes it in every case.
        /// </summary>
        private readonly SerialPort port                = new SerialPort();

        /// <summary>
        /// Pending requests keyed by sequential ID. Its Notify event is the only signal both worker
        /// loops wait on, and Read uses its Count to tell whether any request still awaits data.
        /// </summary>
        private readonly SerialAsyncResults asyncs      = new SerialAsyncResults();
        
        /// <summary>
        /// Serializes port.Write and port.Read. A write therefore waits for any read call in
        /// progress to return, which port.Read does on data or after ReadTimeout.
        /// </summary>
        private Object locker                           = new Object();
        /// <summary>
        /// Run flag for both worker loops and Read. It is volatile so that a false written by
        /// Close, or by OnResponse's IOException handler, is seen by the other threads.
        /// </summary>
        private volatile bool thread;
        private Thread threadRead;
        private Thread threadTimeout;
        
        #endregion

        #region コンストラクタ

        protected SerialConnectionBase()
        {
            thread = false;
        }

        #endregion

        #region インターフェイス実装

        /// <summary>
        /// Disposing is the same as Close, which also disposes the port.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
        }

        #endregion

        #region プロパティ実装

        public string Name
        {
            get;
            set;
        }

        public bool IsOpen
        {
            get { return port.IsOpen; }
        }

        /// <remarks>ポートがオープンしている場合は、指定した値が現在の値と異なる場合に <see cref="SerialException"/> が発生します。<para>IsOpen=False の場合は、いつでも変更できます。</para></remarks>
        public virtual string PortName
        {
            get
            {
                return port.PortName;
            }
            set
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] PortName = " + value );
                // A different name while open throws instead of reaching SerialPort. An equal
                // name, or any name while closed, is stored.
                if( IsOpen && PortName != value )
                {
                    Logger.ConnectionTrace.TraceInformation( Properties.Resources.IDS_E_Serial_InvalidProperty );
                    throw new SerialException(Facility.Agent, (uint)AgentError.InvalidProperty, Resources.IDS_E_Serial_InvalidProperty);
                }
                port.PortName = value;
            }
        }

        /// <remarks>ポートがオープンしている場合は、指定した値が現在の値と異なる場合に <see cref="SerialException"/> が発生します。<para>IsOpen=False の場合は、いつでも変更できます。</para></remarks>
        public virtual int BaudRate
        {
            get { return port.BaudRate; }
            set
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] BaudRate = " + value.ToString( CultureInfo.InvariantCulture ) );
                // Reapplying the current value to an open port passes. For example, open at 9600,
                // setting 9600 is stored, while setting 19200 throws InvalidProperty.
                if( IsOpen && BaudRate != value )
                {
                    Logger.ConnectionTrace.TraceInformation( Properties.Resources.IDS_E_Serial_InvalidProperty );
                    throw new SerialException(Facility.Agent, (uint)AgentError.InvalidProperty, Resources.IDS_E_Serial_InvalidProperty);
                }
                port.BaudRate = value;
            }
        }

        /// <remarks>ポートがオープンしている場合は、指定した値が現在の値と異なる場合に <see cref="SerialException"/> が発生します。<para>IsOpen=False の場合は、いつでも変更できます。</para></remarks>
        public virtual Parity Parity
        {
            get { return port.Parity; }
            set
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Parity = " + value );
                // As with the other line settings, only a changed value on an open port is
                // refused.
                if( IsOpen && Parity != value )
                {
                    Logger.ConnectionTrace.TraceInformation( Properties.Resources.IDS_E_Serial_InvalidProperty );
                    throw new SerialException(Facility.Agent, (uint)AgentError.InvalidProperty, Resources.IDS_E_Serial_InvalidProperty);
                }
                port.Parity = value;
            }
        }

        /// <remarks>ポートがオープンしている場合は、指定した値が現在の値と異なる場合に <see cref="SerialException"/> が発生します。<para>IsOpen=False の場合は、いつでも変更できます。</para></remarks>
        public virtual int DataBits
        {
            get { return port.DataBits; }
            set
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] DataBits = " + value.ToString( CultureInfo.InvariantCulture ) );
                // Same rule: an equal value is accepted while open, and any value is accepted
                // while closed.
                if( IsOpen && DataBits != value )
                {
                    Logger.ConnectionTrace.TraceInformation( Properties.Resources.IDS_E_Serial_InvalidProperty );
                    throw new SerialException(Facility.Agent, (uint)AgentError.InvalidProperty, Resources.IDS_E_Serial_InvalidProperty);
                }
                port.DataBits = value;
            }
        }

        /// <remarks>ポートがオープンしている場合は、指定した値が現在の値と異なる場合に <see cref="SerialException"/> が発生します。<para>IsOpen=False の場合は、いつでも変更できます。</para></remarks>
        public virtual StopBits StopBits
        {
            get { return port.StopBits; }
            set
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] StopBits = " + value );
                // Same rule as the other settings; a differing stop-bit value throws only while
                // the port is open.
                if( IsOpen && StopBits != value )
                {
                    Logger.ConnectionTrace.TraceInformation( Properties.Resources.IDS_E_Serial_InvalidProperty );
                    throw new SerialException(Facility.Agent, (uint)AgentError.InvalidProperty, Resources.IDS_E_Serial_InvalidProperty);
                }
                port.StopBits = value;
            }
        }

        /// <summary>
        /// Protected pass-through to SerialPort.WriteTimeout, which bounds port.Write inside Write.
        /// </summary>
        protected int WriteTimeout
        {
            get { return port.WriteTimeout; }
            set { port.WriteTimeout = value;}
        }

        /// <summary>
        /// Decides how long a blocked port.Read in Read waits before TimeoutException. Read can
        /// only re-check the flag and the pending count after each timeout plus its 100 ms pause.
        /// </summary>
        protected int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value;}
        }

        #endregion

        #region メソッド

        /// <summary>
        /// ポートをクローズし、現在のストリームに関連付けられているすべてのリソースを解放します。
        /// </summary>
        public virtual void Close()
        {
            try
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Close() Start." );
                // Clearing the flag first makes both loops exit at their next check instead of
                // waiting again.
                thread = false;
                // Set after Clear, which resets Notify, so a worker about to wait still wakes.
                asyncs.Clear( new ErrorInformation( Facility.Agent, (uint)AgentError.PortClosed , "The port is closed.") );
                asyncs.Notify.Set();
                // Join blocks until each worker returns. A worker inside Read returns once its
                // current port.Read times out and it sees the cleared flag.
                if( threadRead != null )
                {
                    threadRead.Join();
                    threadRead = null;
                }
                if( threadTimeout != null )
                {
                    threadTimeout.Join();
                    threadTimeout = null;
                }
                port.Close();
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Close() End." );
            }
            catch(Exception ex)
            {
                // Errors while closing are only traced; the caller sees no exception.
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Close() " + ex.Message );
            }
            finally
            {
                // The port is disposed even if joining or closing failed.
                port.Dispose();
            }
        }

        /// <summary>
        /// プロトコルに対してリクエストを行います。
        /// レスポンスの返還の要求の有無に関らず、リクエストに必要な情報を <see cref="System.IO.Ports.SerialPort"/> に対して送信します。
        /// </summary>
        /// <param name="args">非同期リクエストの情報</param>
        public virtual void Request( SerialAsyncResult args )
        {
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Request() Start." );

            // Stays -1 until GetRequestData succeeds, so if building the frame fails, the catch
            // block calls Remove with -1.
            int id = -1;
            try
            {
                using( RequestData data = GetRequestData( args ) )
                {
                    Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Request() SID=0x" + data.SequentialID.ToString( "X4", CultureInfo.InvariantCulture ) + " IsNeedResponse=" + data.IsNeedResponse.ToString( CultureInfo.InvariantCulture ) );
                    
                    id = data.SequentialID;
                    // Registered before Write so that a reply read straight after sending can be
                    // matched to args.
                    asyncs.Add( id, args );
                    Logger.ProtocolTrace.Trace( "Request Data..." );
                    Dump( data.Buffer, 0, data.Buffer.Length );
                    Write(data.Buffer, 0, data.Buffer.Length);
                    Logger.ProtocolTrace.Trace( "Sended Request Data..." );
                    // Wakes OnResponse to read the reply and OnTimeout to start checking
                    // deadlines.
                    asyncs.Notify.Set();
                }
                // レスポンスの返還の要求がない場合、通知する
                if( args.Request.IsNeedResponse == false )
                {
                    // With no reply expected, completion happens here right after writing, with an
                    // empty buffer rather than null.
                    args.Response.Buffer = new byte[0];
                    args.OnCompleted();
                }
            }
            catch(Exception ex)
            {
                // An IOException from the write maps to FailedWriting. Anything else, including a
                // failure in GetRequestData, maps to FailedRequest.
                AgentError e = ((ex is System.IO.IOException) ? AgentError.FailedWriting : AgentError.FailedRequest);
                args.Response.Error = new ErrorInformation( Facility.Agent, (uint)e, ex.Message );
                // The error is stored on Response before completing. SerialAsyncResult ignores
                // this call if the request had already finished.
                args.OnCompleted();
                asyncs.Remove( id );
                Logger.EventLogTrace.TraceWarning( "[SerialConnectionBase] Request() " + ex + "  " + ex.Message );
            }
            finally
            {
                Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Request() End." );
            }
        }

        protected virtual void OnResponse()
        {
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] OnResponse() Start." );
            // Notify is the only handle, so WaitAny blocks until Request, Close or the IO error
            // path sets it.
            WaitHandle[] events = new WaitHandle[]{ asyncs.Notify };
            while(thread)
            {
                try
                {
                    //イベントが発生するまで待つ
                    WaitHandle.WaitAny( events );
                    // Close sets Notify after clearing the flag, and this check lets the loop exit
                    // without reading.
                    if(!thread)
                    {
                        break;
                    }
                    using( ResponseData data = GetResponseData() )
                    {
                        Logger.ConnectionTrace.Trace( "[SerialConnectionBase] OnResponse() SID=0x" + data.SequentialID.ToString( "X4", CultureInfo.InvariantCulture ) );
                        // The reply's ID selects the pending result, and the frame object is
                        // disposed right after.
                        asyncs.SetResponse( data.SequentialID, data.Buffer );
                    }
                }
                catch(Exception ex)
                {
                    // Errors other than IOException are only logged, and the loop waits again.
                    Logger.EventLogTrace.TraceWarning( "[SerialConnectionBase] OnResponse() " + ex + "  " + ex.Message );
                    if( ex is System.IO.IOException )
                    {
                        // A port IO failure ends this loop and wakes OnTimeout, which then sees
                        // the cleared flag and exits. FailedReading is handed to asyncs.Clear for
                        // the pending requests.
                        thread = false;
                        asyncs.Notify.Set();
                        ErrorInformation error = new ErrorInformation( Facility.Agent, (uint)AgentError.FailedReading, ex.Message );
                        asyncs.Clear( error );
                    }
                }
            }
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Response Thread End." );
        }

        protected virtual void OnTimeout()
        {
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] OnTimeout() Start." );
            WaitHandle[] events = new WaitHandle[]{ asyncs.Notify };
            while(thread)
            {
                try
                {
                    //イベントが発生するまで待つ
                    WaitHandle.WaitAny( events );
                    // The wake-up from Close lands here, and the loop ends without a final timeout
                    // check.
                    if(!thread)
                    {
                        break;
                    }
                    // The 10 ms pause spaces out successive CheckTimeout calls.
                    Thread.Sleep( 10 );
                    asyncs.CheckTimeout();
                }
                catch(Exception ex)
                {
                    // Errors are logged and the loop continues; only the flag stops it.
                    Logger.EventLogTrace.TraceWarning( "[SerialConnectionBase] OnTimeout() " + ex.Message );
                }
            }
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Timeout Thread End." );
        }

        #endregion

        #region 通信関連メソッド

        /// <summary>
        /// Every write goes through locker so it never interleaves with a port.Read in progress.
        /// </summary>
        protected void Write( byte[] buff , int offset , int count)
        {
            lock( locker )
            {
                port.Write( buff , offset , count );
            }
        }

        /// <summary>
        /// Reads until count bytes have arrived at offset, adding up partial reads. It returns
        /// early with fewer bytes when the flag is cleared or no request is pending, so callers
        /// must compare the result with count. Example: count 8, the first port.Read gives 3 bytes
        /// and the second gives 5, so read ends at 8.
        /// </summary>
        protected int Read( byte[] buff , int offset , int count)
        {
            int read = 0;
            while(read < count)
            {
                try
                {
                    // Checked before each chunk, so Close or an empty queue stops reading even
                    // partway through a frame.
                    if(!thread || asyncs.Count == 0)
                    {
                        break;
                    }
                    lock( locker )
                    {
                        read += port.Read( buff , offset + read , count - read);
                    }
                }
                catch(TimeoutException)
                {
                    // A timeout is expected while the device is quiet. Unless the loop is stopped,
                    // it waits 100 ms and tries again.
                    if(!thread || asyncs.Count == 0)
                    {
                        break;
                    }
                    Thread.Sleep( 100 );
                }
            }
            return read;
        }
        
        /// <summary>
        /// Logs the bytes as two-digit hex, 16 per trace line, followed by the remainder. For
        /// example, 20 bytes give one line of 16 and one of 4, while exactly 16 bytes give a full
        /// line followed by an empty one.
        /// </summary>
        protected static void Dump( byte[] buff , int offset , int count)
        {
            int n = 0;
            string hex = string.Empty;
            for( int i=offset; i<offset+count; i++ )
            {
                n++;
                hex += buff[i].ToString( "X02" ) + " ";
                if( n == 16 )
                {
                    Logger.ProtocolTrace.Trace( hex );
                    n = 0;
                    hex = string.Empty;
                }
            }
            Logger.ProtocolTrace.Trace( hex );
        }
        #endregion
    }
}
