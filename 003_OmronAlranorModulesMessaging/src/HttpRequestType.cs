using System;
using System.Net;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// Control code of an HTTP request: method, headers, cookies and write buffering.
	/// </summary>
	public class HttpRequestType : IRequestType
	{
		/// <summary>
		/// HTTP methods of a request
		/// </summary>
		public enum HttpMethods
		{
			/// <summary>GET: no body is sent</summary>
			GetRequest,
			/// <summary>POST: the data is sent as the body</summary>
			PostRequest
		}

		/// <summary>
		/// Contructor: a POST request with buffered writing
		/// </summary>
		public HttpRequestType()
		{
			this.HttpMethod = HttpMethods.PostRequest;
			this.AllowWriteStreamBuffering = true;
		}

		/// <summary>
		/// Protocol of this request type: "http"
		/// </summary>
		public string Protocol
		{
			get
			{
				return "http";
			}
		}

		/// <summary>
		/// HTTP method of the request
		/// </summary>
		public HttpMethods HttpMethod { get; set; }

		/// <summary>
		/// Request headers, or null
		/// </summary>
		public WebHeaderCollection Headers { get; set; }

		/// <summary>
		/// Request cookies, or null
		/// </summary>
		public CookieCollection Cookies { get; set; }

		/// <summary>
		/// Boolean which is true when the body of a POST request is buffered before it is sent
		/// </summary>
		public bool AllowWriteStreamBuffering { get; set; }
	}
}
