using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Omron.Alranor.Modules.NexLicenseProvider;
using Omron.Alranor.Modules.Tracing;
using Omron.Alranor.Modules.Messaging.Properties;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// Describes the object which is accessed for HTTP communication.
	/// </summary>
	[LicenseProvider(typeof(NexLicenseProvider.MwNexLicenseProvider))]
	public class HttpConnection : IConnection, IDisposable
	{
		/// <summary>
		/// Boolean which is true once the license problem has been reported
		/// </summary>
		static private bool mInformed = false;

		/// <summary>
		/// The object for thread synchronization
		/// </summary>
		private static object mSync = new object();

        /// <summary>
        /// License information
        /// </summary>
        private NexLicenseProvider.CommonNexLicense license;

		/// <summary>
		/// The URI of this connection
		/// </summary>
		private Uri mBaseAddress;

		/// <summary>
		/// Connection state
		/// </summary>
		private bool mIsConnected;

		/// <summary>
		/// Boolean which is true when this object can be streamed
		/// </summary>
		private bool mCanStream = true;

		/// <summary>
		/// Boolean which is true when this object can be operated in blocking mode
		/// </summary>
		private bool mEnableBlocking = true;
		
		/// <summary>
		/// The setting value of connection timeout
		/// </summary>
		private int mTimeout = HttpSystem.DefaultTimeout;

		/// <summary>
		/// Contructor
		/// </summary>
		public HttpConnection()
		{
			ValidateLicense();
			mBaseAddress = null;
		}

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="uriString">The URI of HTTP</param>		
		public HttpConnection(string uriString)
		{
			ValidateLicense();
			Uri uri = ValidateHttpUrl(uriString);
			mBaseAddress = uri;
		}

		/// <summary>
		/// Check license
		/// </summary>
		private void ValidateLicense()
		{
            lock (mSync)
            {
                try
                {
                    this.license = (CommonNexLicense)LicenseManager.Validate(typeof(HttpConnection), this);

                    if (!this.license.IsLicensed && !mInformed)
                    {
                        mInformed = true;
                        this.license.WriteEvenLog();
                        this.license.ShowLicense();
                        HttpTrace.TraceSource.TraceWarning("License Error:" + this.license.License);
                    }
                }
                catch
                {
                    if (!mInformed)
                    {
                        mInformed = true;
                        CommonNexLicense.WriteNoLicenseEvenLog(typeof(HttpConnection));
                        CommonNexLicense.ShowNoLicenseWarning(typeof(HttpConnection));
                        HttpTrace.TraceSource.TraceWarning("No License");
                    }
                }
            }
		}

		#region IConnection members

		/// <summary>
		/// Boolean which is true when this object has connection
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return this.mIsConnected;
			}
		}

		/// <summary>
		/// The URI of this connection
		/// </summary>
		public string BaseAddress
		{
			get
			{
				if (this.mBaseAddress == null)
				{
					return null;
				}
				else
				{
					return this.mBaseAddress.ToString();
				}
			}
		}

		/// <summary>
		/// The setting value of connection timeout
		/// </summary>
		public int Timeout
		{
			get
			{
				return this.mTimeout;
			}
			set
			{
				if (value != -1 && value <= 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				this.mTimeout = value;
			}
		}

		/// <summary>
		/// The connection mode of this connection, true = Blocking mode(Default), false = NonBlocking mode
		/// </summary>
		public bool EnableBlocking
		{
			get
			{
				return this.mEnableBlocking;
			}
			set
			{
				if (!value)
				{
					throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Boolean which is true when this object can be streamed
		/// </summary>
		public bool CanStream
		{
			get
			{
				return this.mCanStream;
			}
		}
	
		/// <summary>
		/// Make a connection
		/// </summary>
		public void Connect()
		{
			HttpTrace.TraceSource.Trace("HttpConnection.Connect()");
			if (this.mIsConnected)
			{
				throw new InvalidOperationException(Resources.ErrorConnetcted);
			}
			if (this.mBaseAddress == null)
			{
				throw new InvalidOperationException(Resources.ErrorNoBaseAddress);
			}
			this.mIsConnected = true;
		}

		/// <summary>
		/// Make a connection with specified URI
		/// </summary>
		/// <param name="uriString">The URI of HTTP</param>
		public void Connect(string uriString)
		{
			HttpTrace.TraceSource.Trace(String.Format("HttpConnection.Connect({0})", uriString));
			if (this.mIsConnected)
			{
				throw new InvalidOperationException(Resources.ErrorConnetcted);
			}
			Uri uri = ValidateHttpUrl(uriString);
			this.mBaseAddress = uri;
			this.mIsConnected = true;
		}

		/// <summary>
		/// Validate URI format
		/// </summary>
		/// <param name="uriString">The URI of HTTP</param>
		/// <returns>Uri class instance</returns>
		private Uri ValidateHttpUrl(string uriString)
		{
			if (uriString == null)
			{
				throw new ArgumentNullException();
			}
			if (!uriString.StartsWith("http://"))
			{
				throw new FormatException();
			}
			return new Uri(uriString);
		}

		/// <summary>
		/// Release a connection
		/// </summary>
		public void Close()
		{
			HttpTrace.TraceSource.Trace("HttpConnection.Close()");
			this.mIsConnected = false;
			Dispose();
		}

		/// <summary>
		/// Requests connected server as text format
		/// </summary>
		/// <param name="textData">Request data as string type</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(string textData)
		{
			return Request(textData, 0);
		}

		/// <summary>
		/// Requests connected server as text format
		/// </summary>
		/// <param name="textData">Request data as string type</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(string textData, int additionalTimeout)
		{
			return Request(textData, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Requests connected server as text format
		/// </summary>
		/// <param name="textData">Request data as string type</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(string textData, IRequestType requestType)
		{
			return Request(textData, 0, requestType);
		}

		/// <summary>
		/// Requests connected server as text format
		/// </summary>
		/// <param name="textData">Request data as string type</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(string textData, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.Request({0},{1},{2})", 
				textData, additionalTimeout, requestType));
			if (textData == null)
			{
				throw new ArgumentNullException();
			}
			byte[] binaryData = Encoding.UTF8.GetBytes(textData);
			return Request(binaryData, additionalTimeout, requestType);
		}

		/// <summary>
		/// Requests connected server as binary format
		/// </summary>
		/// <param name="binaryData">Request data as binary format</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(byte[] binaryData)
		{
			return Request(binaryData, 0);
		}

		/// <summary>
		/// Requests connected server as binary format
		/// </summary>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(byte[] binaryData, int additionalTimeout)
		{
			return Request(binaryData, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Requests connected server as binary format
		/// </summary>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(byte[] binaryData, IRequestType requestType)
		{
			return Request(binaryData, 0, requestType);
		}

		/// <summary>
		/// Requests connected server as binary format
		/// </summary>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse Request(byte[] binaryData, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.Request({0},{1},{2})", 
				binaryData, additionalTimeout, requestType));
			if (!this.mIsConnected)
			{
				throw new InvalidOperationException(Resources.ErrorClosed);
			}
			
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.mBaseAddress);
			request.KeepAlive = true;
			return RequestTo(request, binaryData, additionalTimeout, requestType);
		}
		
		/// <summary>
		/// Requests specified server as text format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="textData">Request data as string type</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, string textData)
		{
			return RequestTo(address, textData, 0);
		}

		/// <summary>
		/// Requests specified server as text format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="textData">Request data as string type</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, string textData, int additionalTimeout)
		{
			return RequestTo(address, textData, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Requests specified server as text format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="textData">Request data as string type</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, string textData, IRequestType requestType)
		{
			return RequestTo(address, textData, 0, requestType);
		}

		/// <summary>
		/// Requests specified server as text format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="textData">Request data as string type</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, string textData, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.RequestTo({0},{1},{2},{3})",
				address, textData, additionalTimeout, requestType));
			if (textData == null)
			{
				throw new ArgumentNullException();
			}
			byte[] binaryData = Encoding.UTF8.GetBytes(textData);
			return RequestTo(address, binaryData, additionalTimeout, requestType);
		}

		/// <summary>
		/// Requests specified server as binary format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="binaryData">Request data as binary format</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, byte[] binaryData)
		{
			return RequestTo(address, binaryData, 0);
		}

		/// <summary>
		/// Requests specified server as binary format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout)
		{
			return RequestTo(address, binaryData, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Requests specified server as binary format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, byte[] binaryData, IRequestType requestType)
		{
			return RequestTo(address, binaryData, 0, requestType);
		}

		/// <summary>
		/// Requests specified server as binary format
		/// </summary>
		/// <param name="address">The URI of request server</param>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>		
		public IResponse RequestTo(string address, byte[] binaryData, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.RequestTo({0},{1},{2},{3})",
				address, binaryData, additionalTimeout, requestType));
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			HttpWebRequest request;
			if (this.mIsConnected)
			{
				// When connection mode, join Base and Absolute URI
				Uri uri = new Uri(this.mBaseAddress, address);
				request = (HttpWebRequest)WebRequest.Create(uri);
				request.KeepAlive = true;
			}
			else
			{
				// When no-connection mode, create specified server accessor
				request = (HttpWebRequest)WebRequest.Create(ValidateHttpUrl(address));
				request.KeepAlive = false;
			}
			return RequestTo(request, binaryData, additionalTimeout, requestType);
		}

		/// <summary>
		/// Calculation of Timeout
		/// </summary>
		/// <param name="additionalTimeout">additionalTimeout</param>
		/// <returns>revised timeout</returns>
		private int ReviseTimeout(int additionalTimeout)
		{
			// calculate timeout
			int revisedTimeout = 0;
			if (this.mTimeout == -1 || additionalTimeout == -1)
			{
				revisedTimeout = -1;
			}
			else if (additionalTimeout > 0)
			{
				long selectTimeoutLong = (long)this.mTimeout + (long)additionalTimeout;
				if (selectTimeoutLong > int.MaxValue)
				{
					revisedTimeout = int.MaxValue;
				}
				else
				{
					revisedTimeout = (int)selectTimeoutLong;
				}
			}
			else
			{
				revisedTimeout = this.mTimeout + additionalTimeout;
				if (revisedTimeout <= 0)
				{
					throw new ArgumentOutOfRangeException();
				}
			}

			return revisedTimeout;
		}

		/// <summary>
		/// Connect for Socket
		/// </summary>
		/// <param name="request">HttpWebRequest</param>
		private void ConnectSocket(HttpWebRequest request)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				HttpTrace.TraceSource.Trace(
					String.Format("HttpConnection.ConnectSocket Timeout={0}", mTimeout));

				IAsyncResult ar = socket.BeginConnect(request.Address.Host, request.Address.Port, null, null);
				ar.AsyncWaitHandle.WaitOne(mTimeout, true);

				LingerOption option = new LingerOption(true, 0);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option);

				if (!socket.Connected)
				{
					HttpTrace.TraceSource.Trace(
						String.Format("HttpConnection.ConnectSocket throw WebException"));
					throw new WebException(Resources.ErrorTimeout);
				}
			}
			catch (SocketException x)
			{
				HttpTrace.TraceSource.TraceWarning(
					String.Format("Caught SocketException - {0} ({1})", x.Message, x.ErrorCode));
				throw new WebException(x.Message + "(" + x.ErrorCode + ")");
			}
			finally
			{
				socket.Close();
				HttpTrace.TraceSource.Trace(
					String.Format("HttpConnection.ConnectSocket end"));
			}
		}

		/// <summary>
		/// Check behavior before request
		/// </summary>
		/// <param name="request">HttpWebRequest</param>
		private void ConnectCheck(HttpWebRequest request)
		{
			HttpTrace.TraceSource.Trace(String.Format("HttpConnection.ConnectCheck Target={0}", request.Address.Host.ToString()));

			if (request.Address.Host.Equals("127.0.0.1"))
			{
				HttpTrace.TraceSource.Trace(String.Format("HttpConnection.ConnectCheck Target=127.0.0.1"));
				return;
			}

			if (HttpSystem.EnableConnectCheck == 1)
			{
				ConnectSocket(request);
			}
		}

		/// <summary>
		/// Requests specified server as POST-based HTTP method
		/// </summary>
		/// <param name="request">HttpWebRequest</param>
		/// <param name="binaryData">Request data as binary format</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>The instance implementing IResponse</returns>
		private IResponse RequestTo(HttpWebRequest request, byte[] binaryData, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.RequestTo({0},{1},{2},{3})", 
				request, binaryData, additionalTimeout, requestType));
			SetRequestHeader(request, additionalTimeout, requestType);
			ConnectCheck(request);
			
			HttpTrace.TraceSource.Trace(String.Format("Request to {0}", request.Address));

			// Send body data when HTTP method is POST
			HttpWebResponse response = null;
			try
			{
				if (request.Method.Equals("POST"))
				{
					if (binaryData == null)
					{
						throw new ArgumentNullException("binaryData");
					}
					request.ContentLength = binaryData.Length;
					Stream requestStream = request.GetRequestStream();
					try
					{
						requestStream.Write(binaryData, 0, binaryData.Length);
					}
					catch
					{
						request.Abort();
						throw;
					}
					requestStream.Close();
				}
				HttpTrace.TraceSource.Trace(
					String.Format("Call GetResponse(). Timeout={0}ms (Base={1}ms,Additional={2}ms), Resource={3}/{4}", 
					request.Timeout, Timeout, additionalTimeout,
					request.ServicePoint.CurrentConnections, request.ServicePoint.ConnectionLimit));
				response	= (HttpWebResponse)request.GetResponse();
			}
			catch (WebException x)
			{
				HttpTrace.TraceSource.TraceWarning(
					String.Format("Caught Exception - {0} {1}", x.GetType(), x.Message));
				if (x.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webResponse = (HttpWebResponse)x.Response;
					webResponse.Close();
					HttpException httpException = new HttpException(
						x.Message + " " + HttpException.GetMessage(webResponse.StatusCode), x);
					HttpTrace.TraceSource.TraceWarning(
						String.Format("Throw HttpException - {0}", httpException.Message));
					throw httpException;
				}
				throw x;
			}
			catch (Exception x)
			{
				HttpTrace.TraceSource.TraceWarning(
					String.Format("Caught Exception - {0} {1}", x.GetType(), x.Message));
				throw x;
			}
			// Returns HttpResponse object
			return new HttpResponse(response, request.Timeout);
		}
		
		/// <summary>
		/// Get a stream object for sending request
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth)
		{
			return GetStreamedRequest(contentLnegth, 0);
		}

		/// <summary>
		/// Get a stream object for sending request
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout)
		{
			return GetStreamedRequest(contentLnegth, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Get a stream object for sending request
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, IRequestType requestType)
		{
			return GetStreamedRequest(contentLnegth, 0, requestType);
		}

		/// <summary>
		/// Get a stream object for sending request
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, int additionalTimeout, IRequestType requestType)
		{
			return GetStreamedRequestCommon(contentLnegth, "", additionalTimeout, requestType);
		}

		/// <summary>
		/// Get a stream object for sending request
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="address">The URI of request server</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>Stream object for sending request</returns>
		private IStreamedRequest GetStreamedRequestCommon(long contentLnegth, string address, int additionalTimeout, IRequestType requestType)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpConnection.GetStreamedRequestCommon({0},{1},{2},{3})",
				contentLnegth, address, additionalTimeout, requestType));
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			if (!this.mIsConnected)
			{
				throw new InvalidOperationException(Resources.ErrorClosed);
			}

			// Create HTTP instance
			Uri uri = new Uri(this.mBaseAddress, address);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

			// Check request method
			SetRequestHeader(request, additionalTimeout, requestType);
			if(request.Method.Equals("GET"))
			{
				throw new ArgumentException(Resources.ErrorCannotUseGetMethod, "requestType"); 
			}

			request.KeepAlive = true;
			request.ContentLength = contentLnegth;
			Stream requestStream = request.GetRequestStream();
			return new HttpStreamedRequest(requestStream, request, this);
		}

		/// <summary>
		/// Set request header
		/// </summary>
		/// <param name="request">HttpWebRequest</param>
		/// <param name="additionalTimeout">additionalTimeout</param>
		/// <param name="requestType">requestType</param>
		private void SetRequestHeader(HttpWebRequest request, int additionalTimeout, IRequestType requestType)
		{
			HttpRequestType httpRequestType;
			if (requestType != null)
			{
				if (!requestType.Protocol.Equals("http"))
				{
					throw new ArgumentException("requestType");
				}
				httpRequestType = requestType as HttpRequestType;
			}
			else
			{
				httpRequestType = new HttpRequestType();
			}

			//  set timeout
			request.Timeout = this.ReviseTimeout(additionalTimeout);

			// disable proxy
			request.Proxy = null;
			request.ServicePoint.UseNagleAlgorithm = false;

			request.Credentials = new NetworkCredential("USERNAME_PLACEHOLDER", "PASSWORD_PLACEHOLDER");
			request.PreAuthenticate = true;

			//  set request header
			if (httpRequestType.Headers != null)
			{
				request.Headers = httpRequestType.Headers;
			}

			//  set cookies
			if (httpRequestType.Cookies != null)
			{
				request.CookieContainer = new CookieContainer();
				request.CookieContainer.Add(httpRequestType.Cookies);
			}

			// set ConnectionLimit / MaxIdleTime
			request.ServicePoint.ConnectionLimit = HttpSystem.ConnectionLimit;
			request.ServicePoint.MaxIdleTime = HttpSystem.MaxIdleTime;

			// POST -specific setting
			if (httpRequestType.HttpMethod == HttpRequestType.HttpMethods.PostRequest)
			{
				request.Method = "POST";
				request.ServicePoint.Expect100Continue = false;
				request.AllowWriteStreamBuffering = httpRequestType.AllowWriteStreamBuffering;
			}
		}

		/// <summary>
		/// Get a stream object for sending request to specified server
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="address">The URI of request server</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout)
		{
			return GetStreamedRequest(contentLnegth, address, additionalTimeout, (IRequestType)null);
		}

		/// <summary>
		/// Get a stream object for sending request to specified server
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="address">The URI of request server</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, IRequestType requestType)
		{
			return GetStreamedRequest(contentLnegth, address, 0, requestType);
		}

		/// <summary>
		/// Get a stream object for sending request to specified server
		/// </summary>
		/// <param name="contentLnegth">Length of binary data</param>
		/// <param name="address">The URI of request server</param>
		/// <param name="additionalTimeout">Additionaly timeout time for request</param>
		/// <param name="requestType">Control code for requesting</param>
		/// <returns>Stream object for sending request</returns>
		public IStreamedRequest GetStreamedRequest(long contentLnegth, string address, int additionalTimeout, IRequestType requestType)
		{
			return GetStreamedRequestCommon(contentLnegth, address, additionalTimeout, requestType);
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Release unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (this.license != null)
			{
				this.license.Dispose();
			}
		}

		#endregion

		/// <summary>
		/// connection option
		/// </summary>
		public IConnectionOptions ConnectionOptions
		{
			set
			{
				throw new NotSupportedException();
			}
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}
