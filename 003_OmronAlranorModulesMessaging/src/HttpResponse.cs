using System;
using System.IO;
using System.Net;
using System.Text;

using Omron.Alranor.Modules.Messaging.Properties;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// Describes the response from the host.
	/// </summary>
	public class HttpResponse : IResponse
	{
		/// <summary>
		/// Buffer size for reading response
		/// </summary>
		const int cBufferSize = 4096;

		/// <summary>
		/// Initial size of memory stream for reading response
		/// </summary>
		const int cInitMemorySize = 32768;

		/// <summary>
		/// The instance of HTTP response
		/// </summary>
		private HttpWebResponse mResponse;

		/// <summary>
		/// The setting value of connection timeout
		/// </summary>
		private int mTimeout = HttpSystem.DefaultTimeout;
		
		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="response">The response from HTTP server</param>
		/// <param name="timeout">Connection timeout setting value</param>
		public HttpResponse(HttpWebResponse response, int timeout)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpResponse({0},{1})",response,timeout));
			if (response == null)
			{
				throw new ArgumentNullException();
			}
			if (timeout <= 0 && timeout != -1)
			{
				throw new ArgumentOutOfRangeException();
			}
			this.mResponse = response;
			this.mTimeout = timeout;
		}

		#region IResponse members

		/// <summary>
		/// Length of response data
		/// </summary>
		public long ContentLength
		{
			get
			{
				return this.mResponse.ContentLength;
			}
		}		

		/// <summary>
		/// Get cookie
		/// </summary>
		public CookieCollection Cookies
		{
			get
			{
				return this.mResponse.Cookies;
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
				if (value <= 0 && value != -1)
				{
					throw new ArgumentOutOfRangeException();
				}
				this.mTimeout = value;
			}
		}

		/// <summary>
		/// Get header
		/// </summary>
		public WebHeaderCollection Headers
		{
			get
			{
				return this.mResponse.Headers;
			}
		}


		/// <summary>
		/// Content type of response
		/// </summary>
		public string ContentType
		{
			get
			{
				return this.mResponse.ContentType;
			}
		}

		/// <summary>
		/// Encoding type of response
		/// </summary>
		public string ContentEncoding
		{
			get
			{
				return this.mResponse.ContentEncoding;
			}
		}

		/// <summary>
		/// Returns BinaryReader for reading response
		/// </summary>
		/// <returns>The BinaryReader object</returns>
		public BinaryReader GetBinaryReader()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.GetBinaryReader()");
			Stream responseStream = this.mResponse.GetResponseStream();
			if (!responseStream.CanRead)
			{
				throw new InvalidOperationException(Resources.ErrorReleasedSocket);
			}
			responseStream.ReadTimeout = this.mTimeout;
			return new BinaryReader(responseStream);
		}

		/// <summary>
		/// Returns StreamReader for reading response
		/// </summary>
		/// <returns>The StreamReader object</returns>
		public StreamReader GetStreamReader()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.GetStreamReader()");
			return GetStreamReader(new UTF8Encoding(true));
		}

		/// <summary>
		/// Returns StreamReader for reading response
		/// </summary>
		/// <param name="encoding">Encoding setting</param>
		/// <returns>The StreamReader object</returns>
		public StreamReader GetStreamReader(Encoding encoding)
		{
			HttpTrace.TraceSource.Trace(
				String.Format("HttpResponse.GetStreamReader({0})",encoding));
			if (encoding == null)
			{
				throw new ArgumentNullException();
			}
			Stream readStream = this.mResponse.GetResponseStream();
			if (!readStream.CanRead)
			{
				throw new InvalidOperationException(Resources.ErrorReleasedSocket);
			}
			readStream.ReadTimeout = this.mTimeout;
			return new StreamReader(readStream, encoding);
		}

		/// <summary>
		/// Returns the response from the host as string type
		/// </summary>
		/// <returns>String type data of response</returns>
		public string GetString()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.GetString()");
			StreamReader stream = GetStreamReader();
			string ret = stream.ReadToEnd();
			stream.Close();
			return ret;
		}

		/// <summary>
		/// Returns the response from the host as binary format
		/// </summary>
		/// <returns>Binary type data of response</returns>
		public byte[] GetBytes()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.GetBtyes()");
			BinaryReader readStream = GetBinaryReader();
			byte[] mem = null;
			int readLength = 0;
			long allReadLength = 0;
			byte[] work= new byte[cBufferSize];
			MemoryStream stream = new MemoryStream(cInitMemorySize);
			while ((readLength = readStream.Read(work, 0, work.Length)) != 0)
			{
				allReadLength = allReadLength + readLength;
				if (stream.Length < allReadLength)
				{
					stream.SetLength(allReadLength);
				}
				stream.Write(work, 0, readLength);
			}
			readStream.Close();
			mResponse.Close();
			mem = stream.ToArray();
			stream.Close();
			return mem;
		}

		/// <summary>
		/// Release a connection
		/// </summary>
		public void Close()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.Close()");
			this.mResponse.Close();
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Release unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			HttpTrace.TraceSource.Trace("HttpResponse.Dispose()");
			Close();
		}

		#endregion
	}
}
