using System;
using System.IO;
using System.Net;

using Omron.Alranor.Modules.Messaging.Properties;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// An HTTP request whose body is written piece by piece, then answered.
	/// </summary>
	public class HttpStreamedRequest : IStreamedRequest
	{
		/// <summary>
		/// Stream of the request body
		/// </summary>
		private Stream mRequestStream;

		/// <summary>
		/// The request
		/// </summary>
		private HttpWebRequest mRequest;

		/// <summary>
		/// The connection that made the request
		/// </summary>
		private HttpConnection mOwner;

		/// <summary>
		/// Length of the body written so far
		/// </summary>
		private long mWritten;

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="requestStream">Stream of the request body</param>
		/// <param name="request">The request</param>
		/// <param name="owner">The connection that made the request</param>
		public HttpStreamedRequest(Stream requestStream, HttpWebRequest request, HttpConnection owner)
		{
			this.mRequestStream = requestStream;
			this.mRequest = request;
			this.mOwner = owner;
		}

		/// <summary>
		/// Writes a part of the request body
		/// </summary>
		public void Write(byte[] buffer, int offset, int count)
		{
			HttpTrace.TraceSource.Trace(String.Format("HttpStreamedRequest.Write({0},{1},{2})", buffer, offset, count));
			if (this.mRequestStream == null)
			{
				throw new InvalidOperationException(Resources.ErrorClosed);
			}
			this.mRequestStream.Write(buffer, offset, count);
			this.mWritten += count;
		}

		/// <summary>
		/// Ends the body and returns the response
		/// </summary>
		/// <returns>The instance implementing IResponse</returns>
		public IResponse GetResponse()
		{
			HttpTrace.TraceSource.Trace("HttpStreamedRequest.GetResponse()");
			if (this.mWritten != this.mRequest.ContentLength)
			{
				throw new InvalidOperationException(Resources.ErrorLengthIsNotMatch);
			}
			Close();
			try
			{
				return new HttpResponse((HttpWebResponse)this.mRequest.GetResponse(), this.mRequest.Timeout);
			}
			catch (WebException x)
			{
				if (x.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webResponse = (HttpWebResponse)x.Response;
					webResponse.Close();
					throw new HttpException(x.Message + " " + HttpException.GetMessage(webResponse.StatusCode), x);
				}
				throw;
			}
		}

		/// <summary>
		/// Closes the request body
		/// </summary>
		public void Close()
		{
			if (this.mRequestStream != null)
			{
				this.mRequestStream.Close();
				this.mRequestStream = null;
			}
		}

		/// <summary>
		/// Release unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
